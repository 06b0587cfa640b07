/*
 * Buffers event dictionaries and posts them in batches to the /v1/server-recv endpoint. Send and
 * Track fill a locked list, Flush cuts it into batches of at most 20, and SendToServer tries each
 * POST up to three times. Each batch is wrapped with the app ID before it is sent, success is read
 * from a boolean success field, and batches that still fail are written to Log.Analytics. A
 * 15-second timer and Close also flush.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;
using ThinkingData.Analytics;

namespace ETModel
{
    public class HiveBatchConsumer : ITDConsumer
{
    /// <summary>
    /// Client的默认缓存日志条
    /// </summary>
    protected const int MaxFlushBatchSize = 20;

    /// <summary>
    /// Pending messages in arrival order; this list is also the object that Send and Flush lock on.
    /// </summary>
    private readonly List<Dictionary<string, object>> _messageList;
    private readonly string _appId;
    private readonly string _url;
    private readonly int _batchSize;
    private readonly int _requestTimeoutMillisecond;
    private readonly bool _throwException;
    private readonly bool _compress;
    private Timer _timer;

    protected const int DefaultTimeOutSecond = 30;

    /// <summary>
    /// Takes the app ID first; this form throws on upload failure and turns gzip off.
    /// </summary>
    public HiveBatchConsumer(string appId, string serverUrl) : this(appId, serverUrl, MaxFlushBatchSize, DefaultTimeOutSecond, true, false)
    {
    }

    private readonly HttpClient _httpClient = new HttpClient();
	
	/// <summary>
    /// 构造 BatchConsumer
    /// </summary>
    /// <param name="appId">项目的APP ID</param>
    /// <param name="serverUrl">数据接收URL</param>
    /// <param name="batchSize">缓存大小</param>
    /// <param name="requestTimeoutSecond">网络请求的超时时间(单位:秒)</param>
	/// <param name="throwException">上传异常时是否抛出异常</param>
    /// <param name="compress">是否压缩</param>
    public HiveBatchConsumer(string appId, string serverUrl, int batchSize, int requestTimeoutSecond, bool throwException, bool compress = true)
    {
        _appId = appId;
        _messageList = new List<Dictionary<string, object>>(100);

		// The leading slash makes this path replace any path in serverUrl, keeping only the
		// scheme, host and port.
		var relativeUri = new Uri("/v1/server-recv", UriKind.Relative);

        _url = new Uri(new Uri(serverUrl), relativeUri).AbsoluteUri;
        // Batch size is capped at 20, so larger requests are reduced to 20.
        _batchSize = Math.Min(MaxFlushBatchSize, batchSize);
        _throwException = throwException;
        _compress = compress;

        _requestTimeoutMillisecond = requestTimeoutSecond * 1000;
        _httpClient.Timeout = TimeSpan.FromMilliseconds(_requestTimeoutMillisecond);
        _httpClient.DefaultRequestHeaders.TryAddWithoutValidation("compress", _compress ? "gzip" : "none");
        _httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Content-Type", "application/json");
		
		// TimerTask flushes every 15 seconds, so a partly filled buffer still gets sent.
		_timer = new Timer
			{
				Enabled = true,
				Interval = 15 * 1000
			};
			_timer.Start();
			_timer.Elapsed += TimerTask;
			
            Log.Info(@"********** HiveBatchConsumer：Begin ***********");
    }

    public void Flush()
    {
        lock (_messageList)
        {
            while (_messageList.Count != 0)
            {
                var batchCount = Math.Min(_batchSize, _messageList.Count);
                var batchList = _messageList.GetRange(0, batchCount);
                // Messages are removed before they are sent, so a batch never returns to the
                // buffer even if it fails.
                _messageList.RemoveRange(0, batchCount);

                // Each batch is sent as one object that holds appId and logBody, the list of
                // messages, instead of as a bare array.
                DData data = new DData();
                data.Set("appId",this._appId);
                data.Set("logBody",batchList);
				
                string dataStr;
                try
                {
                    dataStr = Serializer.JsonText.Serialize(data);
                }
                catch (Exception ex)
                {
                    if (_throwException)
                    {
                        throw new TDException("Failed to serialize data.", ex);
                    }

                    Log.Error(ex);
                    // With throwing off, a batch that fails to serialize is dropped and the next
                    // one is tried.
                    continue;
                }

                try
                {
                    // SendToServer is async void, so this call returns at its first await and the
                    // request continues after the lock is released.
                    SendToServer(batchList, dataStr);
                }
                catch (Exception ex)
                {
                    if (_throwException)
                    {
                        throw new TDException("Failed to send message with BatchConsumer.", ex);
                    }

                    return;
                }
            }
        }
    }

    public void Send(Dictionary<string, object> message)
    {
        lock (_messageList)
        {
            _messageList.Add(message);
            TDLog.Log("Enqueue to buffer.");

            // Flush runs inside this lock; Monitor locks are re-entrant, so Flush's own lock on
            // the same list succeeds.
            if (_messageList.Count >= _batchSize)
            {
                Flush();
            }
        }
    }

    public void Track(string event_name, Dictionary<string, object> properties)
    {
        // Null or empty names are rejected before anything is queued.
        if (String.IsNullOrEmpty(event_name))
        {
            throw new ArgumentException("The event name must be provided.");
        }
        
        // Copies the caller's dictionary so that adding category leaves it unchanged. A null
        // properties argument makes this constructor throw, and Add throws if a category key is
        // already present.
        properties = new Dictionary<string, object>(properties);
        properties.Add("category", event_name); 
        Send(properties); 
    }

    private async void SendToServer(List<Dictionary<string, object>> batchList, string dataStr)
    {
        var retryTimes = 3;
        TDLog.Log("Send data, request: {0}", dataStr);

        do
        {
            try
            {
                // GetBytes returns null when encoding fails; ByteArrayContent then throws, and
                // that counts as one failed attempt.
                var byteContent = new ByteArrayContent(GetBytes(dataStr));
                byteContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                using var response = await _httpClient.PostAsync(_url, byteContent);

                // A non-2xx status throws here and uses up an attempt.
                var rspStream = await response.EnsureSuccessStatusCode().Content.ReadAsStreamAsync();
                var resultJson = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(rspStream);

                if (TDLog.Enable)
                {
                    var debugRsp = await response.Content.ReadAsStringAsync();
                    TDLog.Log("Send data with result: {0}", debugRsp);
                }

                // Only a JSON true in success counts as accepted. A missing field, false or any
                // other kind throws a TDException, using message when present, and the catch below
                // treats it as a failed attempt.
                if (!resultJson.TryGetValue("success", out var success) || success.ValueKind != JsonValueKind.True)
                {
                    throw new TDException($"error msg: {(resultJson.ContainsKey("message") ? (object)resultJson["message"] : "invalid data format")}");
                }

                return;
            }
            catch (Exception e)
            {
                // After three failures the last error is logged and the batch goes to LogFailure;
                // retries follow immediately with no delay.
                retryTimes--;
                if (retryTimes <= 0)
                {
                    Log.Error(e);
                }
            }
        } while (retryTimes > 0);

        LogFailure(batchList);
    }

    /// <summary>
    /// Writes each message of a failed batch, without the appId wrapper, as its own JSON line to
    /// Log.Analytics; a null batch is ignored.
    /// </summary>
    private static void LogFailure(List<Dictionary<string, object>> batchList)
    {
        if (batchList == null)
        {
            return;
        }

        foreach (var dic in batchList)
        {
            Log.Analytics(Serializer.JsonText.Serialize(dic));
        }
    }

    private byte[] GetBytes(string inputStr)
    {
        try
        {
            var bytes = Encoding.UTF8.GetBytes(inputStr);
            if (_compress)
            {
                using var ms = new MemoryStream();
                using (var compress = new GZipStream(ms, CompressionMode.Compress))
                {
                    compress.Write(bytes, 0, bytes.Length);
                }
                return ms.ToArray();
            }
            return bytes;
        }
        catch (Exception e)
        {
            Log.Error(e);
            return null;
        }
    }
	
	/// <summary>
    /// 关闭TA BatchConsumer,清空未上传日志并且关闭定时上传
    /// </summary>
    public void Close()
    {
        // The timer is stopped before the final Flush, so no timed flush runs after Close begins.
        if(_timer != null) { _timer.Close(); _timer = null; }
        Flush();
    }

    public bool IsStrict()
    {
        return false;
    }

    /// <summary>
    /// 定时上报
    /// </summary>
    private void TimerTask(object source, ElapsedEventArgs args)
    {
        try
        { 
            // Exceptions from Flush, such as a TDException when throwing is on, are logged here
            // instead of leaving the timer callback.
            if ( _messageList.Count > 0)
            {
                Flush();
            }
        }
        catch (Exception e)
        {
           Log.Error(e);
        }
    }
}
}
