/*
 * Keeps one registry, shared across the scene, that groups character Transforms by tag and is
 * reached through a lazily resolved singleton. The static instance property returns the cached
 * component if there is one, then searches the scene, and as a last resort creates a new
 * GameObject carrying the component. Callers of AddToActiveCharacters therefore never see a null
 * instance. Awake overwrites the cache with whichever component wakes.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class ActiveCharactersHelper : MonoBehaviour {
  static ActiveCharactersHelper _instance;
  
  public static ActiveCharactersHelper instance {
    get {
      if (_instance != null) {
        return _instance;
      } else {
        _instance = FindObjectOfType<ActiveCharactersHelper> ();
        if (_instance != null) {
          return _instance;
        } else {
          GameObject _instanceContainer = new GameObject ("ActiveCharactersHelper");
          _instanceContainer.transform.localPosition = Vector3.zero;
          _instanceContainer.transform.localRotation = Quaternion.identity;
          _instanceContainer.transform.localScale = Vector3.one;
          _instance = _instanceContainer.AddComponent<ActiveCharactersHelper> ();
          return _instance;
        }
      }
    }
  }
  
  Dictionary<string, List<Transform>> activeCharacters = new Dictionary<string, List<Transform>>();
  
  static List<string> tempList = new List<string>();
  
  void Awake() {
    _instance = this;
  }

  void Update () {
    
  }
  
  /// <summary>
  /// A null tag is ignored. The first Transform for a new tag creates that tag's list, and later
  /// ones are appended. No duplicate check is made, so the same Transform can appear twice under
  /// one tag.
  /// </summary>
  public static void AddToActiveCharacters(string charTag, Transform charTransform) {
    if (charTag == null) {
      return;
    }
    
    if (!instance.activeCharacters.ContainsKey(charTag)) {
      List<Transform> charTransforms = new List<Transform>();
      instance.activeCharacters.Add(charTag, charTransforms);
      charTransforms.Add(charTransform);
    } else {
      List<Transform> charTransforms;
      bool hasVal = instance.activeCharacters.TryGetValue(charTag, out charTransforms);
      if (hasVal) {
        instance.activeCharacters[charTag].Add(charTransform);
      }      
    }
    
    tempList = new List<string>(instance.activeCharacters.Keys);
    
    foreach (string charTagN in tempList) {
      List<Transform> charTransforms;
      bool hasVal = instance.activeCharacters.TryGetValue(charTagN, out charTransforms);
      
      if (hasVal) {
        for (int i = 0; i < charTransforms.Count; i++) {
        }
      }
    }
  }
}
