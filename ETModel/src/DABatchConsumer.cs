/*
 * Buffers analytics event dictionaries in memory and posts them in JSON batches to the server's
 * /api/push/data/batch endpoint. Send and Track add to a shared list under a lock and call Flush
 * once the list reaches the batch size; a 15-second timer and Close also call Flush. Flush cuts
 * the list into batches, serializes each one and hands it to SendToServer, which gzips it if
 * enabled and tries the POST up to three times. Batches that still fail are written message by
 * message to Log.Acquisition.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Timers;
using ThinkingData.Analytics;

namespace ETModel
{
    public class DABatchConsumer : IDAConsumer, ITDConsumer
{
    /// <value>Client的默认缓存日志条数</value>
    protected const int MaxFlushBatchSize = 20;

    /// <summary>
    /// Pending messages in arrival order; this list is also the object that Send and Flush lock on.
    /// </summary>
    private readonly List<Dictionary<string, object>> _messageList;
    private readonly string _url;
    private readonly string _appId;
    private readonly int _batchSize;
    private readonly int _requestTimeoutMillisecond;
    private readonly bool _throwException;
    private readonly bool _compress;

    protected const int DefaultTimeOutSecond = 30;


    /// <summary>
    /// Two-argument form: batch size 20, a 30-second timeout, exceptions thrown on upload failure,
    /// and gzip on.
    /// </summary>
    public DABatchConsumer(string serverUrl, string appId) : this(serverUrl, appId, MaxFlushBatchSize, DefaultTimeOutSecond, true, true)
    {
    }
	
	/// <summary>
	/// Keeps the default batch size and timeout but turns exception throwing off and lets the
	/// caller choose compression.
	/// </summary>
	public DABatchConsumer(string serverUrl, string appId, bool compress) : this(serverUrl, appId, MaxFlushBatchSize, DefaultTimeOutSecond, false, compress)
    {
    }
    /// <summary>
    /// Passes through the four-argument form, so throwing is off and gzip is on.
    /// </summary>
    public DABatchConsumer(string serverUrl, string appId, int batchSize) : this(serverUrl, appId, batchSize,
        DefaultTimeOutSecond)
    {
    }

    public DABatchConsumer(string serverUrl, string appId, int batchSize, int requestTimeoutSecond) : this(serverUrl, appId, batchSize, requestTimeoutSecond, false, true)
    {
    }

    /// <summary>
    /// One HttpClient per consumer; its timeout and default headers are set once in the constructor
    /// and reused by every POST.
    /// </summary>
    private readonly HttpClient _httpClient = new HttpClient();
	/// <summary>
	/// Not readonly because Close sets it to null, which also makes a second Close skip the timer.
	/// </summary>
	private Timer _timer;
	
    /// <summary>
    /// 构造 BatchConsumer
    /// </summary>
    /// <param name="serverUrl">数据接收URL</param>
    /// <param name="appId">项目的APP ID</param>
    /// <param name="batchSize">缓存大小，即积累多少条数据后发送，取值范围(0,20]</param>
    /// <param name="requestTimeoutSecond">网络请求的超时时间(单位:秒)</param>
    /// <param name="throwException">上传异常时是否抛出异常</param>
	/// <param name="compress">是否压缩</param>
    public DABatchConsumer(string serverUrl, string appId, int batchSize, int requestTimeoutSecond, bool throwException, bool compress = true)
    {
        _messageList = new List<Dictionary<string, object>>(100);

        // The relative path starts with a slash, so combining it with serverUrl keeps only the
        // scheme, host and port and drops any path serverUrl had.
        var relativeUri = new Uri("/api/push/data/batch", UriKind.Relative);
        _url = new Uri(new Uri(serverUrl), relativeUri).AbsoluteUri;

        _appId = appId;
        // Caps the batch at 20: a request for 50 becomes 20, while smaller values are kept as
        // given.
        _batchSize = Math.Min(MaxFlushBatchSize, batchSize);
        _throwException = throwException;
		_compress = compress;
        
        // For example, 30 seconds becomes 30000 ms, which is applied as the HttpClient timeout for
        // each request.
        _requestTimeoutMillisecond = requestTimeoutSecond * 1000;
        _httpClient.Timeout = TimeSpan.FromMilliseconds(_requestTimeoutMillisecond);
        // This header and GetBytes both follow _compress, so the encoding the header announces
        // matches the body that is sent.
        _httpClient.DefaultRequestHeaders.TryAddWithoutValidation("compress", _compress? "gzip" : "none");
        _httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Content-Type", "application/json");
		
		// Every 15 seconds TimerTask flushes whatever is buffered, so events still go out when
		// traffic is too low to fill a batch.
		_timer = new Timer
			{
				Enabled = true,
				Interval = 15 * 1000
			};
			_timer.Start();
			_timer.Elapsed += TimerTask;
    }

    public void Send(Dictionary<string, object> message)
    { 
        // The lock is re-entrant, so the Flush call below can take the same lock again on this
        // thread.
        lock (_messageList)
        {
            _messageList.Add(message);
            DALog.Log("Enqueue to buffer.");

            // With batch size 20, the 20th queued message triggers a flush of the whole buffer.
            if (_messageList.Count >= _batchSize)
            {
                Flush();
            }
        }
    }

    public void Flush()
    {
        lock (_messageList)
        {
            // Drains the buffer in slices: 45 queued messages with batch size 20 go out as 20, 20
            // and 5.
            while (_messageList.Count != 0)
            {
                var batchCount = Math.Min(_batchSize, _messageList.Count);
                var batchList = _messageList.GetRange(0, batchCount);
                // Messages are removed before they are sent, so a batch never returns to the
                // buffer, whatever happens to it afterwards.
                _messageList.RemoveRange(0, batchCount);

                string dataStr;
                try
                {
                    dataStr = Serializer.JsonText.Serialize(batchList);
                }
                catch (Exception ex)
                {
                    // When throwing is on, the exception leaves Flush and the messages still in
                    // the buffer stay queued for the next call.
                    if (_throwException)
                    {
                        throw new DAException("Failed to serialize data.", ex);
                    }

                    Log.Error(ex);
                    // With throwing off, the batch that failed to serialize is dropped and the
                    // loop moves on to the next one.
                    continue;
                }

                try
                {
                    // SendToServer is async void, so this call returns at its first await; the
                    // HTTP work and its retries continue after Flush has moved on and released the
                    // lock.
                    SendToServer(batchList, dataStr);
                }
                catch (Exception ex)
                {
                    if (_throwException)
                    {
                        throw new DAException("Failed to send message with BatchConsumer.", ex);
                    }

                    return;
                }
            }
        }
    }

    /// <summary>
    /// Tries the POST up to three times. A response counts as handled once it has a 2xx status and
    /// a readable code field, and any exception along the way uses up one attempt.
    /// </summary>
    private async void SendToServer(List<Dictionary<string, object>> batchList, string dataStr)
    {
        var retryTimes = 3;
        DALog.Log("Send data, request: {0}", dataStr);
        // A null result means encoding or compression failed, so the batch goes straight to
        // LogFailure without a request.
        var dataBytes = GetBytes(dataStr);
        if (dataBytes == null)
        {
            LogFailure(batchList);
            return;
        }

        do
        {
            try
            {
                // Each attempt builds fresh content from the same bytes.
                var byteContent = new ByteArrayContent(dataBytes);
                byteContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                using var response = await _httpClient.PostAsync(_url, byteContent);

                // A non-2xx status throws here and counts as a failed attempt.
                var rspStream = await response.EnsureSuccessStatusCode().Content.ReadAsStreamAsync();
                var resultJson = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(rspStream);

                // The body is read a second time as text only when debug logging is on.
                if (DALog.Enable)
                {
                    var debugRsp = await response.Content.ReadAsStringAsync();
                    DALog.Log("Send data with result: {0}", debugRsp);
                }

                // Zero means the server accepted the batch. A missing code field throws
                // KeyNotFoundException, which also counts as a failed attempt.
                var code = resultJson["code"].GetInt32();
                if (code != 0)
                {
                    // For -1, -2 and -3 the server's msg is used when present, and a fixed
                    // description otherwise; with throwing off, any non-zero code ends the method
                    // without a retry.
                    switch (code)
                    {
                        case -1:
                            if (_throwException)
                            {
                                // This DAException is raised inside the try, so the catch below
                                // takes it and it counts as a failed attempt instead of reaching
                                // the caller.
                                throw new DAException($"error msg: {(resultJson.ContainsKey("msg") ? (object)resultJson["msg"] : "invalid data format")}");
                            }
                            break;
                        case -2:
                            if (_throwException)
                            {
                                throw new DAException($"error msg: {(resultJson.ContainsKey("msg") ? (object)resultJson["msg"] : "APP ID doesn't exist")}");
                            }
                            break;
                        case -3:
                            if (_throwException)
                            {
                                throw new DAException($"error msg: {(resultJson.ContainsKey("msg") ? (object)resultJson["msg"] : "invalid ip transmission")}");
                            }
                            break;
                        default:
                            if (_throwException)
                            {
                                throw new DAException($"Unexpected response return code: {code}");
                            }
                            break;
                    }
                }

                return;
            }
            catch (Exception e)
            {
                // After the third failure retryTimes reaches 0, the error is logged once and the
                // loop exits to LogFailure; earlier failures retry at once with no delay.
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
    /// Writes each message of a failed batch as its own JSON line to Log.Acquisition; a null batch
    /// is ignored.
    /// </summary>
    private static void LogFailure(List<Dictionary<string, object>> batchList)
    {
        if (batchList == null)
        {
            return;
        }

        foreach (var dic in batchList)
        {
            Log.Acquisition(Serializer.JsonText.Serialize(dic));
        }
    }

    /// <summary>
    /// Returns the UTF-8 bytes, gzipped when _compress is set, or null after logging if anything
    /// throws.
    /// </summary>
    private byte[] GetBytes(string inputStr)
    {
        try
        {
            var bytes = Encoding.UTF8.GetBytes(inputStr);
            if (_compress)
            {
                using var ms = new MemoryStream();
                // The GZipStream must be disposed before ToArray so that it writes its last
                // compressed block into the MemoryStream.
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
    /// 关闭DataAcquisition BatchConsumer,清空未上传日志并且关闭定时上传
    /// </summary>
    public void Close()
    {
        // The timer is stopped first, so no timed flush starts after this point; the final Flush
        // then sends what is left.
        if(_timer != null) { _timer.Close(); _timer = null; }
        Flush();
    }

    public bool IsStrict()
    {
        return false;
    }
	
	
	/// <summary>
    /// 定时上报，减少主动上报频率
    /// </summary>
    private void TimerTask(object source, ElapsedEventArgs args)
    {
        try
        { 
            // Flush takes the lock itself; an exception from it, such as a DAException when
            // throwing is on, is logged here instead of escaping the timer callback.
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
	
	/// <summary>
    /// 发送事件数据
    /// </summary>
    /// <param name="eventName">事件名称</param>
    /// <param name="data">上报事件数据</param>
    public void Track(string eventName, Dictionary<string, object> data)
    {
        // Wraps the caller's properties in a four-entry envelope: the event name, a new GUID in
        // hyphenated form, and the UTC time to the second with a literal T and Z.
        Dictionary<string, object> eventSub = new Dictionary<string, object>(4);
        eventSub.Add("event_type", eventName);
        eventSub.Add("event_id", Guid.NewGuid().ToString("D"));
        eventSub.Add("event_time", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"));
        eventSub.Add("properties", data);
        Send(eventSub);
    }

    /// <summary>
    /// 发送用户角色data
    /// </summary>
    /// <param name="data">用户角色数据</param>
    public void UserSet(Dictionary<string, object> data)
    {
        // Role data is sent as an ordinary event named roleInfo.
        Track("roleInfo", data);
    }
}
}
