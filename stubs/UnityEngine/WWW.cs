// Stand-in for UnityEngine.WWW (Unity engine): a real HTTP request (GET, or POST with bytes and headers) made with
// HttpClient on a background task; file:// URLs read the file. Yielding it waits until it is done.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient s_Client = new HttpClient();
        readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
        volatile bool m_Done;
        byte[] m_Bytes;
        string m_Error;
        Texture2D m_Texture;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            Interlocked.Increment(ref StandIn.Engine.s_RequestsInFlight);
            Task.Run(() => Run(url, postData, headers));
        }

        async Task Run(string url, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    m_Bytes = File.ReadAllBytes(new Uri(url).LocalPath);
                    return;
                }
                var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (postData != null) request.Content = new ByteArrayContent(postData);
                if (headers != null)
                    foreach (var h in headers)
                        if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                        {
                            request.Content.Headers.Remove(h.Key);
                            request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                using (HttpResponseMessage response = await s_Client.SendAsync(request, m_Cancel.Token))
                {
                    m_Bytes = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode) m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                m_Error = e is OperationCanceledException ? "Request aborted" : e.Message;
                m_Bytes = m_Bytes ?? new byte[0];
            }
            finally
            {
                m_Done = true;
                Interlocked.Decrement(ref StandIn.Engine.s_RequestsInFlight);
            }
        }

        public string url { get; }
        public bool isDone => m_Done;
        /// <summary>
        /// Only 0 or 1 here; Unity's WWW reports download progress in between.
        /// </summary>
        public float progress => m_Done ? 1f : 0f;
        public override bool keepWaiting => !m_Done;
        public string error => m_Done ? m_Error : null;
        public byte[] bytes => m_Done ? m_Bytes ?? new byte[0] : new byte[0];
        public string text => m_Done && m_Bytes != null ? Encoding.UTF8.GetString(m_Bytes) : "";

        public Texture2D texture
        {
            get
            {
                if (m_Texture == null)
                {
                    m_Texture = new Texture2D(2, 2);
                    m_Texture.LoadImage(bytes);
                }
                return m_Texture;
            }
        }

        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);

        // Aborts a request still in flight.
        public void Dispose() { if (!m_Done) m_Cancel.Cancel(); }
    }
}
