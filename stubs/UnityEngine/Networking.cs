// Stand-in for Unity's UnityEngine.Networking (UnityWebRequest and its handlers, WWWForm): sends real HTTP with System.Net.Http.HttpClient.
// SendWebRequest starts the request in the background; when the response has arrived the operation completes (isDone, completed)
// on the SynchronizationContext that SendWebRequest was called on (the engine's main thread), or at once where there is none.
// https trusts the system's roots and the one PROGRAM_TRUSTED_CERT names, as a device with that root installed does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public partial class UnityWebRequest : IDisposable
	{
		public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

		public const string kHttpVerbGET = "GET";
		public const string kHttpVerbHEAD = "HEAD";
		public const string kHttpVerbPOST = "POST";
		public const string kHttpVerbPUT = "PUT";
		public const string kHttpVerbCREATE = "CREATE";
		public const string kHttpVerbDELETE = "DELETE";

		static readonly HttpClient s_Client = CreateClient(null);
		static CookieContainer s_Cookies = new CookieContainer();

		readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		Dictionary<string, string> m_ResponseHeaders;
		UnityWebRequestAsyncOperation m_Operation;
		CancellationTokenSource m_Abort;
		bool m_Disposed;

		public UnityWebRequest() { }
		public UnityWebRequest(string url) { this.url = url; }
		public UnityWebRequest(Uri uri) { this.uri = uri; }
		public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
		public UnityWebRequest(Uri uri, string method) { this.uri = uri; this.method = method; }
		public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
		{
			this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
		}

		public string url { get; set; }
		public Uri uri { get => string.IsNullOrEmpty(url) ? null : new Uri(url); set => url = value?.AbsoluteUri; }
		public string method { get; set; } = kHttpVerbGET;
		/// <summary>Seconds; 0 waits as long as the server takes.</summary>
		public int timeout { get; set; }
		public UploadHandler uploadHandler { get; set; }
		public DownloadHandler downloadHandler { get; set; }
		public CertificateHandler certificateHandler { get; set; }

		public Result result { get; private set; } = Result.InProgress;
		public bool isDone { get; private set; }
		public long responseCode { get; private set; }
		public string error { get; private set; }

		public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
		public static UnityWebRequest Get(Uri uri) => Get(uri.AbsoluteUri);
		public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, kHttpVerbDELETE);
		public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);
		public static UnityWebRequest Put(string uri, byte[] bodyData) => new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
		public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, bodyData == null ? null : Encoding.UTF8.GetBytes(bodyData));
		public static UnityWebRequest Put(Uri uri, byte[] bodyData) => Put(uri.AbsoluteUri, bodyData);
		public static UnityWebRequest Put(Uri uri, string bodyData) => Put(uri.AbsoluteUri, bodyData);
		/// <summary>The string is URL-encoded and sent as a form.</summary>
		public static UnityWebRequest Post(string uri, string postData)
		{
			var up = new UploadHandlerRaw(string.IsNullOrEmpty(postData) ? null : Encoding.UTF8.GetBytes(WebUtility.UrlEncode(postData))) { contentType = "application/x-www-form-urlencoded" };
			return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), up);
		}
		public static UnityWebRequest Post(string uri, string postData, string contentType)
		{
			var up = new UploadHandlerRaw(string.IsNullOrEmpty(postData) ? null : Encoding.UTF8.GetBytes(postData)) { contentType = contentType };
			return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), up);
		}
		public static UnityWebRequest Post(string uri, WWWForm formData)
		{
			var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(formData.data));
			foreach (var h in formData.headers) r.SetRequestHeader(h.Key, h.Value);
			return r;
		}

		public static string EscapeURL(string s) => s == null ? null : WebUtility.UrlEncode(s);
		public static string UnEscapeURL(string s) => s == null ? null : WebUtility.UrlDecode(s);

		/// <summary>Forgets the cookies that responses have set.</summary>
		public static void ClearCookieCache() { Interlocked.Exchange(ref s_Cookies, new CookieContainer()); }
		public static void ClearCookieCache(Uri uri)
		{
			if (uri == null) { ClearCookieCache(); return; }
			foreach (Cookie c in s_Cookies.GetCookies(uri)) c.Expired = true;
		}

		public void SetRequestHeader(string name, string value)
		{
			if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a request header with a null or empty name");
			if (value == null) throw new ArgumentException("Cannot set a request header with a null value");
			m_RequestHeaders[name] = value;
		}
		public string GetRequestHeader(string name) => m_RequestHeaders.TryGetValue(name, out var v) ? v : null;
		public string GetResponseHeader(string name) => m_ResponseHeaders != null && m_ResponseHeaders.TryGetValue(name, out var v) ? v : null;
		public Dictionary<string, string> GetResponseHeaders() => m_ResponseHeaders == null ? null : new Dictionary<string, string>(m_ResponseHeaders, StringComparer.OrdinalIgnoreCase);

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			if (m_Disposed) throw new ObjectDisposedException(nameof(UnityWebRequest));
			if (m_Operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its original request cannot be sent again");
			m_Operation = new UnityWebRequestAsyncOperation { webRequest = this };
			m_Abort = new CancellationTokenSource();
			var context = SynchronizationContext.Current;
			var op = m_Operation;
			HttpRequestMessage message = null;
			try { message = BuildMessage(); }
			catch (UriFormatException) { }
			var abort = m_Abort.Token;
			Task.Run(async () =>
			{
				var outcome = message != null ? await Exchange(message, abort) : new Outcome { Result = Result.ConnectionError, Error = "Malformed URL" };
				op.m_Run = () => Apply(outcome);
				if (context != null) context.Post(_ => op.Complete(), null);
				else op.Complete();
			});
			return m_Operation;
		}

		public void Abort() { try { m_Abort?.Cancel(); } catch (ObjectDisposedException) { } }

		/// <summary>
		/// The certificate handler is left undisposed here, whereas Unity disposes it along with
		/// the request by default.
		/// </summary>
		public void Dispose()
		{
			if (m_Disposed) return;
			m_Disposed = true;
			if (m_Operation != null && !isDone) Abort();
			uploadHandler?.Dispose();
			downloadHandler?.Dispose();
		}

		sealed class Outcome
		{
			public Result Result;
			public long Code;
			public string Error;
			public byte[] Body;
			public string ContentType;
			public Dictionary<string, string> Headers;
		}

		HttpRequestMessage BuildMessage()
		{
			var target = uri ?? throw new InvalidOperationException("URL not set");
			var message = new HttpRequestMessage(new HttpMethod(string.IsNullOrEmpty(method) ? kHttpVerbGET : method.ToUpperInvariant()), target);
			if (uploadHandler != null)
			{
				message.Content = new ByteArrayContent(uploadHandler.data ?? new byte[0]);
				string type = GetRequestHeader("Content-Type") ?? uploadHandler.contentType ?? "application/octet-stream";
				message.Content.Headers.TryAddWithoutValidation("Content-Type", type);
			}
			foreach (var h in m_RequestHeaders)
			{
				if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) continue;
				if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value) && message.Content != null)
				{
					message.Content.Headers.Remove(h.Key);
					message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
				}
			}
			if (!m_RequestHeaders.ContainsKey("Cookie"))
			{
				string cookies = Volatile.Read(ref s_Cookies).GetCookieHeader(target);
				if (!string.IsNullOrEmpty(cookies)) message.Headers.TryAddWithoutValidation("Cookie", cookies);
			}
			if (certificateHandler != null) message.Options.Set(s_CertificateKey, certificateHandler);
			return message;
		}

		async Task<Outcome> Exchange(HttpRequestMessage message, CancellationToken abort)
		{
			var outcome = new Outcome();
			using var cts = CancellationTokenSource.CreateLinkedTokenSource(abort);
			if (timeout > 0) cts.CancelAfter(TimeSpan.FromSeconds(timeout));
			try
			{
				var client = message.Options.TryGetValue(s_CertificateKey, out var ch) ? CreateClient(ch) : s_Client;
				using (message)
				using (var response = await client.SendAsync(message, HttpCompletionOption.ResponseContentRead, cts.Token))
				{
					outcome.Body = await response.Content.ReadAsByteArrayAsync(cts.Token);
					outcome.Code = (long)response.StatusCode;
					outcome.ContentType = response.Content.Headers.ContentType?.ToString();
					outcome.Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					foreach (var h in response.Headers.Concat(response.Content.Headers)) outcome.Headers[h.Key] = string.Join(", ", h.Value);
					if (response.Headers.TryGetValues("Set-Cookie", out var setCookies))
						foreach (var sc in setCookies) { try { Volatile.Read(ref s_Cookies).SetCookies(message.RequestUri, sc); } catch (CookieException) { } }
					if (outcome.Code >= 400)
					{
						outcome.Result = Result.ProtocolError;
						outcome.Error = $"HTTP/{response.Version.Major}.{response.Version.Minor} {outcome.Code} {response.ReasonPhrase}";
					}
					else outcome.Result = Result.Success;
					if (client != s_Client) client.Dispose();
				}
			}
			catch (OperationCanceledException)
			{
				outcome.Result = Result.ConnectionError;
				outcome.Error = abort.IsCancellationRequested ? "Request aborted" : "Request timeout";
			}
			catch (HttpRequestException e)
			{
				outcome.Result = Result.ConnectionError;
				outcome.Error = e.InnerException is System.Net.Sockets.SocketException se && se.SocketErrorCode == System.Net.Sockets.SocketError.HostNotFound
					? "Cannot resolve destination host" : "Cannot connect to destination host";
			}
			catch (Exception e)
			{
				outcome.Result = Result.ConnectionError;
				outcome.Error = e.Message;
			}
			return outcome;
		}

		void Apply(Outcome outcome)
		{
			result = outcome.Result;
			responseCode = outcome.Code;
			error = outcome.Error;
			m_ResponseHeaders = outcome.Headers;
			if (outcome.Body != null) downloadHandler?.Receive(outcome.Body, outcome.ContentType);
			isDone = true;
		}

		static readonly HttpRequestOptionsKey<CertificateHandler> s_CertificateKey = new HttpRequestOptionsKey<CertificateHandler>("UnityWebRequest.certificateHandler");
		static HttpClient CreateClient(CertificateHandler certificates)
		{
			var handler = new SocketsHttpHandler { UseCookies = false, AllowAutoRedirect = true, MaxAutomaticRedirections = 32, AutomaticDecompression = DecompressionMethods.All };
			if (certificates != null)
				handler.SslOptions.RemoteCertificateValidationCallback = (sender, cert, chain, errors) => cert != null && certificates.Validate(cert.GetRawCertData());
			else
				handler.SslOptions.RemoteCertificateValidationCallback = (sender, cert, chain, errors) => errors == SslPolicyErrors.None || errors == SslPolicyErrors.RemoteCertificateChainErrors && cert != null && InstalledRoot(cert);
			return new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
		}

		/// <summary>Host setting: PROGRAM_TRUSTED_CERT names a root certificate (DER) trusted beside the system's, as one installed on the device.</summary>
		static bool InstalledRoot(X509Certificate certificate)
		{
			var file = Environment.GetEnvironmentVariable("PROGRAM_TRUSTED_CERT");
			if (string.IsNullOrEmpty(file) || !File.Exists(file)) return false;
			using var chain = new X509Chain();
			chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
			chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
			chain.ChainPolicy.CustomTrustStore.Add(X509CertificateLoader.LoadCertificateFromFile(file));
			return chain.Build(X509CertificateLoader.LoadCertificate(certificate.GetRawCertData()));
		}
	}

	public partial class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequest webRequest { get; internal set; }
	}

	public abstract partial class CertificateHandler : IDisposable
	{
		protected virtual bool ValidateCertificate(byte[] certificateData) => false;
		internal bool Validate(byte[] certificateData) => ValidateCertificate(certificateData);
		public void Dispose() { }
	}

	public abstract partial class DownloadHandler : IDisposable
	{
		byte[] m_Data;
		string m_ContentType;
		public string error { get; protected set; }
		public byte[] data => GetData();
		public string text => GetText();
		protected virtual byte[] GetData() => m_Data;
		protected virtual string GetText()
		{
			if (m_Data == null) return null;
			Encoding encoding = Encoding.UTF8;
			try
			{
				var charset = m_ContentType == null ? null : MediaTypeHeaderValue.Parse(m_ContentType).CharSet;
				if (!string.IsNullOrEmpty(charset)) encoding = Encoding.GetEncoding(charset.Trim('"'));
			}
			catch (Exception) { }
			return encoding.GetString(m_Data);
		}
		internal virtual void Receive(byte[] body, string contentType) { m_Data = body; m_ContentType = contentType; }
		public virtual void Dispose() { }
	}

	public sealed partial class DownloadHandlerBuffer : DownloadHandler { }

	public sealed partial class DownloadHandlerTexture : DownloadHandler
	{
		readonly bool m_Readable = true;
		Texture2D m_Texture;
		public DownloadHandlerTexture() { }
		/// <summary>
		/// readable is stored but never used, so the texture is always readable from script,
		/// whereas a nonReadable download in Unity gives one whose pixels scripts cannot read.
		/// </summary>
		public DownloadHandlerTexture(bool readable) { m_Readable = readable; }
		/// <summary>The image is decoded when first asked for, on the caller's (main) thread.</summary>
		public Texture2D texture
		{
			get
			{
				if (m_Texture == null && data != null)
				{
					m_Texture = new Texture2D(2, 2);
					if (!m_Texture.LoadImage(data)) error = "Failed to decode the downloaded image";
				}
				return m_Texture;
			}
		}
	}

	public abstract partial class UploadHandler : IDisposable
	{
		public byte[] data { get; protected set; }
		public string contentType { get; set; }
		public virtual void Dispose() { }
	}

	public sealed partial class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw(byte[] data) { this.data = data; }
	}

	public static partial class UnityWebRequestTexture
	{
		public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(), null);
		public static UnityWebRequest GetTexture(string uri, bool nonReadable) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(!nonReadable), null);
	}
}

namespace UnityEngine
{
	/// <summary>Form fields for UnityWebRequest.Post: URL-encoded, or multipart once binary data is added.</summary>
	public partial class WWWForm
	{
		readonly List<(string name, byte[] value, string fileName, string mimeType)> m_Fields = new List<(string, byte[], string, string)>();
		readonly string m_Boundary = "----UnityWebRequestBoundary" + Guid.NewGuid().ToString("N");
		bool m_Multipart;

		public void AddField(string fieldName, string value) => m_Fields.Add((fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null));
		public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));
		public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
		{
			m_Multipart = true;
			m_Fields.Add((fieldName, contents ?? new byte[0], fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
		}

		public Dictionary<string, string> headers => new Dictionary<string, string>
		{
			{ "Content-Type", m_Multipart ? "multipart/form-data; boundary=\"" + m_Boundary + "\"" : "application/x-www-form-urlencoded" }
		};

		public byte[] data
		{
			get
			{
				if (!m_Multipart)
					return Encoding.UTF8.GetBytes(string.Join("&", m_Fields.Select(f => WebUtility.UrlEncode(f.name) + "=" + WebUtility.UrlEncode(Encoding.UTF8.GetString(f.value)))));
				using var ms = new MemoryStream();
				void Write(string s) { var b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
				foreach (var f in m_Fields)
				{
					Write("--" + m_Boundary + "\r\n");
					if (f.fileName == null) Write($"Content-Disposition: form-data; name=\"{f.name}\"\r\n\r\n");
					else Write($"Content-Disposition: form-data; name=\"{f.name}\"; filename=\"{f.fileName}\"\r\nContent-Type: {f.mimeType}\r\n\r\n");
					ms.Write(f.value, 0, f.value.Length);
					Write("\r\n");
				}
				Write("--" + m_Boundary + "--\r\n");
				return ms.ToArray();
			}
		}
	}
}
