// Stand-in for UnityEngine.WWW: a real asynchronous HTTP GET; a coroutine that yields it resumes on a frame after
// the answer: the frame loop waits for it, so no result hangs on the machine's speed.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        volatile bool done;
        byte[] data;
        string failure;
        readonly Task fetch;

        public WWW(string url)
        {
            fetch = Task.Run(() => Get(url));
        }

        async Task Get(string address)
        {
            try
            {
                using (HttpResponseMessage r = await client.GetAsync(address, cancel.Token))
                {
                    data = await r.Content.ReadAsByteArrayAsync();
                    if (!r.IsSuccessStatusCode) failure = (int)r.StatusCode + " " + r.ReasonPhrase;
                }
            }
            catch (Exception e) { failure = e is OperationCanceledException && cancel.IsCancellationRequested ? "Aborted" : e.Message; }
            done = true;
        }

        public string error { get { return done ? failure : null; } }
        public byte[] bytes { get { return done && data != null ? data : new byte[0]; } }
        public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
        public override bool keepWaiting { get { fetch.Wait(); return false; } }

        public void Dispose() { if (!done) cancel.Cancel(); }
    }
}
