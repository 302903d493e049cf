using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
using UnityEngine.Purchasing.Security;

namespace CompleteProject
{
    // Deriving the Purchaser class from IStoreListener enables it to receive messages from Unity Purchasing.
    public class PurchasesManager : MonoBehaviour, IStoreListener
    {
        /// <summary>
        /// Static, so it outlives this component; a later instance's Start sees it set and skips
        /// initialization.
        /// </summary>
        private static IStoreController m_StoreController;          // The Unity Purchasing system.
        private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

        // Product identifiers for all products capable of being purchased: "convenience" general identifiers for use with Purchasing, and their store-specific identifier counterparts for use with and outside of Unity Purchasing.
        // General product identifiers for the consumable, non-consumable, and subscription products.
        // Use these handles in the code to reference which product to purchase. Also use these values when defining the Product Identifiers on the store. Except, for illustration purposes, the kProductIDSubscription - it has custom Apple and Google identifiers. We declare their store-specific mapping to Unity Purchasing's AddProduct, below.
        private static string kProductIDConsumable = "consumable";
        /// <summary>
        /// These general IDs and the test product are registered below, but ProcessPurchase has no
        /// branch for them, so buying one only completes the transaction.
        /// </summary>
        private static string kProductIDNonConsumable = "nonconsumable";
        private static string kProductIDSubscription = "subscription";

        private static string myTestProduct = "test";

        /// <summary>
        /// Used as the general ID and as both store IDs, so the text must match the product defined
        /// in each store. ProcessPurchase compares definition.id with these fields ordinally, so
        /// any change in text or case changes which purchase grants crystals.
        /// </summary>
        private static string product10Crystals = "com.cyteno.cybersphereonline.10crystals";
        private static string product20Crystals = "com.cyteno.cybersphereonline.20crystals2";
        private static string product50Crystals = "com.cyteno.cybersphereonline.50crystals";
        private static string product120Crystals = "com.cyteno.cybersphereonline.120crystals";

        /// <summary>
        /// Registered as NonConsumable, so the store keeps it owned and can deliver it again on
        /// restore, and ProcessPurchase reapplies it each time.
        /// </summary>
        private static string productMaxLevel = "com.cyteno.cybersphereonline.maxlevel";

        // Apple App Store-specific product identifier for the consumable and non-consumable product.
        private static string kProductNameAppleConsumable = "com.unity3d.test.services.purchasing.consumable";
        private static string kProductNameAppleNonConsumable = "com.unity3d.test.services.purchasing.nonconsumable";

        // Apple App Store-specific product identifier for the subscription product.
        private static string kProductNameAppleSubscription = "com.unity3d.test.services.purchasing.subscription";

        // Apple App Store-specific product identifier test product.
        private static string myTestProductApple = "myTestProductAppleStore";

        // Store-specific identifiers for each of the real crystal packs.
        private static string product10CrystalsApple = "com.cyteno.cybersphereonline.10crystals";
        /// <summary>
        /// Same strings as the general IDs; keep each pair in step, since the lookup by general ID
        /// resolves through this mapping.
        /// </summary>
        private static string product20CrystalsApple = "com.cyteno.cybersphereonline.20crystals2";
        private static string product50CrystalsApple = "com.cyteno.cybersphereonline.50crystals";
        private static string product120CrystalsApple = "com.cyteno.cybersphereonline.120crystals";

        // Apple store id for MaxLevel
        private static string productMaxLevelApple = "com.cyteno.cybersphereonline.maxlevel";

        // Google Play Store-specific product identifier consumable and non-consumable product.
        private static string kProductNameGooglePlayConsumable = "com.unity3d.test.services.purchasing.consumable";
        private static string kProductNameGooglePlayNonConsumable = "com.unity3d.test.services.purchasing.nonconsumable";

        // Google Play Store-specific product identifier subscription product.
        private static string kProductNameGooglePlaySubscription = "com.unity3d.test.services.purchasing.subscription";

        // Google Play Store-specific product identifier test product.
        private static string myTestProductGoogle = "test";
        
        // Google Play Store-specific product identifiers for each of the real crystal packs.
        private static string product10CrystalsGoogle = "com.cyteno.cybersphereonline.10crystals";
        /// <summary>
        /// Same strings as the general IDs; keep them in step with the Apple list and the general
        /// list.
        /// </summary>
        private static string product20CrystalsGoogle = "com.cyteno.cybersphereonline.20crystals2";
        private static string product50CrystalsGoogle = "com.cyteno.cybersphereonline.50crystals";
        private static string product120CrystalsGoogle = "com.cyteno.cybersphereonline.120crystals";

        // Google Play Store-specific product identifier for MaxLevel
        private static string productMaxLevelGoogle = "com.cyteno.cybersphereonline.maxlevel";

        /// <summary>
        /// The static controller stays null until OnInitialized succeeds, so a failed
        /// initialization is tried again the next time an instance starts.
        /// </summary>
        void Start()
        {
            // If we haven't set up the Unity Purchasing reference
            if (m_StoreController == null)
            {
                // Begin to configure our connection to Purchasing
                InitializePurchasing();
            }
        }

        /// <summary>
        /// Returns before the store answers. Until OnInitialized runs, IsInitialized is false:
        /// purchases and restores only log, and GetProductPrice returns "?".
        /// </summary>
        public void InitializePurchasing()
        {
            // If we have already connected to Purchasing, see if we've logged in and have determined if the current user is a subscriber.
            if (IsInitialized())
            {
                // Once both references are set, a repeat call stops here and does not rebuild the
                // catalogue.
                Debug.Log("Initialized!");
                return;
            }

            // Create a builder, first passing in a suite of Unity provided stores.
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

            // Add a product to sell / restore by way of its identifier, associating the general identifier with its store-specific identifiers.
            builder.AddProduct(kProductIDConsumable, ProductType.Consumable, new IDs(){
				{ kProductNameAppleConsumable, AppleAppStore.Name },
				{ kProductNameGooglePlayConsumable, GooglePlay.Name },
			});
            // Continue adding the non-consumable product.
            builder.AddProduct(kProductIDNonConsumable, ProductType.NonConsumable, new IDs(){
				{ kProductNameAppleNonConsumable, AppleAppStore.Name },
				{ kProductNameGooglePlayNonConsumable, GooglePlay.Name },
			});
            // And finish adding the subscription product. Notice this uses store-specific IDs, illustrating 
            // if the Product ID was configured differently between Apple and Google stores.
            builder.AddProduct(kProductIDSubscription, ProductType.Subscription, new IDs(){
				{ kProductNameAppleSubscription, AppleAppStore.Name },
				{ kProductNameGooglePlaySubscription, GooglePlay.Name },
            });

            // Add our test product
            builder.AddProduct(myTestProduct, ProductType.Consumable, new IDs(){
                                { myTestProductApple, AppleAppStore.Name },
                                { myTestProductGoogle, GooglePlay.Name },});

            // Add our crystal packs.
            builder.AddProduct(product10Crystals, ProductType.Consumable, new IDs(){
                                { product10CrystalsApple, AppleAppStore.Name },
                                { product10CrystalsGoogle, GooglePlay.Name },});
            builder.AddProduct(product20Crystals, ProductType.Consumable, new IDs(){
                                { product20CrystalsApple, AppleAppStore.Name },
                                { product20CrystalsGoogle, GooglePlay.Name },});
            builder.AddProduct(product50Crystals, ProductType.Consumable, new IDs(){
                                { product50CrystalsApple, AppleAppStore.Name },
                                { product50CrystalsGoogle, GooglePlay.Name },});
            builder.AddProduct(product120Crystals, ProductType.Consumable, new IDs(){
                                { product120CrystalsApple, AppleAppStore.Name },
                                { product120CrystalsGoogle, GooglePlay.Name },});

            // Consumables can be bought again once ProcessPurchase returns Complete; this
            // non-consumable stays owned instead.
            builder.AddProduct(productMaxLevel, ProductType.NonConsumable, new IDs(){
                                { productMaxLevelApple, AppleAppStore.Name },
                                { productMaxLevelGoogle, GooglePlay.Name },});

            // Kick off the remainder of the set-up with an asynchrounous call, passing the configuration 
            // and this class's instance. Expect a response either in OnInitialized or OnInitializeFailed.
            UnityPurchasing.Initialize(this, builder);
        }


        /// <summary>
        /// OnInitialized sets both references together, so in practice both are null or both are
        /// set.
        /// </summary>
        private bool IsInitialized()
        {
            // Only say we are initialized if both the Purchasing references are set.
            return m_StoreController != null && m_StoreExtensionProvider != null;
        }

        /// <summary>
        /// productId must be a general ID added in InitializePurchasing, such as the value of
        /// product10Crystals. Any other ID finds no product, and the call only logs.
        /// </summary>
        public void BuyProduct(string productId)
        {
            BuyProductID(productId);
        }

        // Where purchasing of the consumable is initiated.
        public void BuyConsumable()
        {
            // Buy the consumable product using its general identifier. Expect a response either 
            // through ProcessPurchase or OnPurchaseFailed asynchronously.
            BuyProductID(kProductIDConsumable);
        }


        // Where purchasing of the non-consumable product is initiated.
        public void BuyNonConsumable()
        {
            // Buy the non-consumable product using its general identifier. Expect a response either 
            // through ProcessPurchase or OnPurchaseFailed asynchronously.
            BuyProductID(kProductIDNonConsumable);
        }


        // Where purchasing of the subscription is initiated.
        public void BuySubscription()
        {
            // Buy the subscription product using its general identifier. Expect a response either 
            // through ProcessPurchase or OnPurchaseFailed asynchronously.
            // Notice how we use the general product identifier in spite of this ID being mapped to
            // custom store-specific identifiers above.
            BuyProductID(kProductIDSubscription);
        }

        /// <summary>
        /// Returns price string by product id
        /// </summary>
        /// <param name="productId"></param>
        /// <returns></returns>
        public string GetProductPrice(string productId)
        {
            // Every path returns a string. A store exception is printed and becomes "?", so UI
            // callers never have to handle a throw.
            try
            {
                if (IsInitialized())
                {
                    Product product = m_StoreController.products.WithID(productId);

                    if (product != null && product.availableToPurchase)
                    {
                        return product.metadata.localizedPriceString;
                    }
                    else
                    {
                        // "?" is used for an unknown ID, a product that is not purchasable, and an
                        // uninitialized store, so callers cannot tell these cases apart.
                        return "?";
                    }
                }
                else
                {
                    return "?";
                }
            }
            catch (Exception e)
            {
                print(e);
                return "?";
            }
        }

        /// <summary>
        /// Only starts the purchase. The outcome arrives later in ProcessPurchase or
        /// OnPurchaseFailed, and failures here are only logged, so the caller gets no result.
        /// </summary>
        void BuyProductID(string productId)
        {
            // If the stores throw an unexpected exception, use try..catch to protect my logic here.
            try
            {
                // If Purchasing has been initialized ...
                if (IsInitialized())
                {
                    // ... look up the Product reference with the general product identifier and the Purchasing 
                    // system's products collection.
                    Product product = m_StoreController.products.WithID(productId);

                    // If the look up found a product for this device's store and that product is ready to be sold ... 
                    if (product != null && product.availableToPurchase)
                    {
                        Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));// ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed asynchronously.
                        m_StoreController.InitiatePurchase(product);
                    }
                    // Otherwise ...
                    else
                    {
                        // ... report the product look-up failure situation  
                        Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                    }
                }
                // Otherwise ...
                else
                {
                    // ... report the fact Purchasing has not succeeded initializing yet. Consider waiting longer or retrying initialization.
                    Debug.Log("BuyProductID FAIL. Not initialized.");
                }
            }
            // Complete the unexpected exception handling ...
            catch (Exception e)
            {
                // ... by reporting any unexpected exception for later diagnosis.
                Debug.Log("BuyProductID: FAIL. Exception during purchase. " + e);
            }
        }

        // Restore purchases previously made by this customer. Some platforms automatically restore purchases, like Google. 
        // Apple currently requires explicit purchase restoration for IAP, conditionally displaying a password prompt.
        public void RestorePurchases()
        {
            // If Purchasing has not yet been set up ...
            if (!IsInitialized())
            {
                // ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
                Debug.Log("RestorePurchases FAIL. Not initialized.");
                return;
            }

            // If we are running on an Apple device ... 
            if (Application.platform == RuntimePlatform.IPhonePlayer ||
                Application.platform == RuntimePlatform.OSXPlayer)
            {
                // ... begin restoring purchases
                Debug.Log("RestorePurchases started ...");

                // Fetch the Apple store-specific subsystem.
                var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
                // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
                // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
                apple.RestoreTransactions((result) =>
                {
                    // The first phase of restoration. If no more responses are received on ProcessPurchase then 
                    // no purchases are available to be restored.
                    Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
                });
            }
            // Otherwise ...
            else
            {
                // We are not running on an Apple device. No work is necessary to restore purchases.
                Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
            }
        }


        //  
        // --- IStoreListener
        //

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            // Purchasing has succeeded initializing. Collect our Purchasing references.
            Debug.Log("OnInitialized: PASS");

            // Overall Purchasing system, configured with products for this application.
            m_StoreController = controller;
            // Store specific subsystem, for accessing device-specific store features.
            m_StoreExtensionProvider = extensions;

            foreach(Product product in controller.products.all)
            {
                if (product.availableToPurchase)
                {
                }
            }
        }


        /// <summary>
        /// Both references stay null, so IsInitialized stays false; this callback does not retry,
        /// but the next instance's Start does.
        /// </summary>
        public void OnInitializeFailed(InitializationFailureReason error)
        {
            // Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with the user.
            Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
        }


        /// <summary>
        /// Runs for new purchases and for purchases delivered again at launch or on restore.
        /// Returning Complete tells the store the item was delivered, after which a consumable is
        /// not delivered again, so content must be granted before returning.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            bool validPurchase = true; // Presume valid for platforms with no R.V.

            // Prepare the validator with the secrets we prepared in the Editor
            // obfuscation window.
            var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);

            // On Google Play, result has a single product ID.
            // On Apple stores, receipts contain multiple products.
            try
            {
                // On Google Play, result has a single product ID.
                // On Apple stores, receipts contain multiple products.
                var result = validator.Validate(e.purchasedProduct.receipt);
                // For informational purposes, we list the receipt(s)
                Debug.Log("Receipt is valid. Contents:");
                // An Apple receipt can list several products, but this loop only logs them. The
                // grant below goes by e.purchasedProduct, so one call grants one product.
                foreach (IPurchaseReceipt productReceipt in result)
                {
                    Debug.Log(productReceipt.productID);
                    Debug.Log(productReceipt.purchaseDate);
                    Debug.Log(productReceipt.transactionID);

                    // An as-cast gives null for the other store's receipt type, so at most one of
                    // these two blocks runs per entry.
                    GooglePlayReceipt google = productReceipt as GooglePlayReceipt;
                    if (null != google)
                    {
                        Debug.Log(google.purchaseState);
                    }

                    AppleInAppPurchaseReceipt apple = productReceipt as AppleInAppPurchaseReceipt;
                    if (null != apple)
                    {
                        Debug.Log(apple.originalTransactionIdentifier);
                        Debug.Log(apple.subscriptionExpirationDate);
                        Debug.Log(apple.cancellationDate);
                        Debug.Log(apple.quantity);
                    }
                }
            }
            catch (IAPSecurityException ex)
            {
                // Validate throws this when the receipt fails the check. The purchase is still
                // reported Complete, so the store will not deliver it again, and nothing is
                // granted.
                Debug.Log("Invalid receipt, not unlocking content. " + ex);
                validPurchase = false;
                Debug.Log("Send purchase complete callback");
                return PurchaseProcessingResult.Complete;
            }

            if (validPurchase)
            {
                // Unlock the appropriate content here.
                // Or increment the amount of consumables puchased (e.g. gems, coins, etc)
                // Apple Receipt Statuses that are invalid will throw exceptions

                if(string.Equals(e.purchasedProduct.definition.id, product10Crystals, StringComparison.Ordinal))
                {
                    Debug.Log("10 crystals was successfully purchased");

                    // The amount matches the pack in the ID: 10 here, then 20, 50 and 120 below.
                    CrystalsManager.changeCrystalsCount(10);
                }
                else if (string.Equals(e.purchasedProduct.definition.id, product20Crystals, StringComparison.Ordinal))
                {
                    Debug.Log("20 crystals was successfully purchased");

                    CrystalsManager.changeCrystalsCount(20);
                }
                else if (string.Equals(e.purchasedProduct.definition.id, product50Crystals, StringComparison.Ordinal))
                {
                    Debug.Log("50 crystals was successfully purchased");

                    CrystalsManager.changeCrystalsCount(50);
                }
                else if (string.Equals(e.purchasedProduct.definition.id, product120Crystals, StringComparison.Ordinal))
                {
                    Debug.Log("120 crystals was successfully purchased");

                    CrystalsManager.changeCrystalsCount(120);
                }
                // Reawarding for Pure GS Max Level
                else if(string.Equals(e.purchasedProduct.definition.id, productMaxLevel, StringComparison.Ordinal))
                {
                    Debug.Log("PGS Max Level was successfully PURCHASED");

                    // Runs on every delivery of the max-level product, including restores, and
                    // sets experience to the value the visualizer reports as maximum.
                    int maxExpCount = ExperienceVisualizer.GetMaxExpCount();
                    CrystalsManager.SetExperienceCount(maxExpCount, true);
                    
					// Shop Armory update
                    ArmoryManager armoryManager = ObjectFinder.GetArmorymanager();
                    // The armory may not exist in the current scene; null means there is no panel
                    // to refresh.
                    if (armoryManager != null)
                    {
                        armoryManager.ReselectItem();
                    }

                    // "Buy Cyber Scale to the Max" section update
                    try
                    {
                        // Any exception from refreshing this panel is swallowed, so the purchase
                        // still returns Complete after experience has been set.
                        UISingleScreenExpShop.ReinitializePanel();
                    }
                    catch
                    {

                    }

                }
            }
            else
            {
                Debug.Log("Purchase is not valid");
            }

            // Return a flag indicating whether this product has completely been received, or if the application needs 
            // to be reminded of this purchase at next app launch. Use PurchaseProcessingResult.Pending when still 
            // saving purchased products to the cloud, and when that save is delayed. 
            return PurchaseProcessingResult.Complete;
        }


        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            // A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
            // this reason with the user to guide their troubleshooting actions.
            Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
        }
    }
}
