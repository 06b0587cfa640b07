/*
 * Runs operator console commands that patch game data and read this server instance's diagnostic
 * log files. The data commands remove per-legion Redis keys, register accounts for ranked players,
 * clear battle records and pass per-player fixes to RUN. The log commands map the category to a
 * canonical name and validate their arguments first, then read only top-level .log files in that
 * category's directory whose names carry this instance's prefix. LogSearch returns one page from
 * SearchLogPage plus a cursor, and the cursor is accepted only with the same category, keywords
 * and context size.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ETModel;

namespace ETHotfix
{
	/// <summary>
	/// 紧急修改指令
	/// </summary>
	public partial class ReplCommandProvider: AReplCommandProvider
	{
		/// <summary>
		/// 清空所有的军团的某key的数据
		/// </summary>
		public async ETTask RemoveAllLegionKey(ExecutionContext context, string key)
		{
			context.Print($"[{App.Name}-{App.DistId}] 开始删除所有军团的 {{legionId}}:{key} 数据");
			
			// count tallies keys Redis reported as removed and total tallies legions visited, so
			// the final message reads e.g. 37/40 when three legions had no such key; a null guid
			// list prints 0/0.
			int count = 0;
			int total = 0;
			string[] guids = await NameComponentSystem.GetAllLegionGuids(SingleComponent<NameComponent>.Instance);
			if (guids != null)
			{
				total = guids.Length;
				// Each legion's key is removed and awaited in turn, so the loop finishes only
				// after every delete has answered.
				foreach (string guid in guids)
				{
					string redisKey = RedisConst.GenerateKey(guid, key);
					bool removed = await Redis.COMMON.RemoveKeyAsync(redisKey);
					if (removed)
					{
						count++;
					}
				}
			}
			
			context.Print($"[{App.Name}-{App.DistId}] 完成删除所有军团的 {{legionId}}:{key} 数据({count}/{total})");
		}

		/// <summary>
		/// 清空的军团的某key的数据
		/// </summary>
		public async ETTask RemoveLegionKey(ExecutionContext context, string guid, string key)
		{
			string redisKey = RedisConst.GenerateKey(guid, key);
			bool isSuccess = await Redis.COMMON.RemoveKeyAsync(redisKey);
			// The outcome comes only from the bool returned by RemoveKeyAsync, and the message
			// shows the full Redis key built from guid and key.
			if (isSuccess)
			{
				context.Print($"[{App.Name}-{App.DistId}] 删除军团数据 {redisKey} 成功");
			}
			else
			{
				context.Print($"[{App.Name}-{App.DistId}] 删除军团数据 {redisKey} 失败");
			}
		}
		
		/// <summary>
		/// 转移玩家账号
		/// </summary>
		public async ETTask TransferUser(ExecutionContext context, string guid, string newAccount)
		{
			// The lambda captures context and newAccount so RUN receives only the per-player
			// callback; nameof passes the command name along with it.
			await RUN(context, guid, r => { return Transfer(context, r, newAccount); }, nameof(TransferUser));
		}

		/// <summary>
		/// 创建排行榜前999名的玩家
		/// </summary>
		public async ETTask CreateTop999(ExecutionContext context)
		{
			// AssertG runs before any rank query or account is created.
			AssertG();

			RankMember[] list = await Api.Rank.QueryMembersAsync(1001, 1, 999);
			if (list != null)
			{
				// One random password is shared by every account created in this call and is
				// printed once at the end, so it cannot be recovered afterwards.
				string password = Guid.NewGuid().ToString("N");
				int count = 0;
				for (int i = 0; i < list.Length; i++)
				{
					RankMember member = list[i];
					
					// D3 pads the rank to at least three digits, e.g. rank 7 gives "top007" and
					// rank 42 gives "top042".
					string account = $"top{member.Rank:D3}";				

					string errorCode = await RoleSystem.RegisterAccount(account, password, member.Dist, member.Guid);
					
					// A null error code counts as a successful registration; any other value is
					// skipped without a message.
					if(errorCode == null)
					{
						++count;
					}
				}

				context.Print($"共生成{count}/{list.Length}个账号，密码：{password}");
			}
		}

		/// <summary>
		/// 清空战斗记录
		/// </summary>
		/// <param name="isRedis">true: Redis, false: Mongo</param>
		public async ETTask ClearBattleLogRecord(ExecutionContext context, bool isRedis = true)
		{
			// Redis clearing has no result count, so this branch prints and returns before the
			// Mongo path runs.
			if (isRedis)
			{
				// 清空redis
				BattleLogDataSystem.ClearAll(SingleComponent<BattleLogDataComponent>.Instance);
				context.Print($"[{App.Name}-{App.DistId}] 清空 Redis 战斗记录");
				return;
			}
			
			//清空mongo
			long count = await BattleLogDataSystem.ClearAllAsync(SingleComponent<BattleLogDataComponent>.Instance);
			// A negative count means the Mongo clear failed; zero or more is the number of removed
			// records.
			if (count < 0)
			{
				context.Print($"[{App.Name}-{App.DistId}] 清空 Mongo 战斗记录失败");
				return;
			}
			
			context.Print($"[{App.Name}-{App.DistId}] 清空 Mongo 战斗记录 {count} 条");
		}

		/// <summary>
		/// 重设玩家等级
		/// </summary>
		public async ETTask ResetPlayerLevel(ExecutionContext context, string guid, int level)
		{
			// Same pattern as TransferUser: the level goes to DoFixLevel inside the callback
			// handed to RUN.
			await RUN(context, guid, r => { return DoFixLevel(context, r, level); }, nameof(ResetPlayerLevel));
		}

		/// <summary>
		/// Lists this instance's log files of one category, newest first, and prints a summary line
		/// followed by one line per file.
		/// </summary>
		public void LogList(ExecutionContext context, string category = "Error", string fileNameContains = "", int count = 20)
		{
			// Category is resolved before validation, so a bad category throws ahead of any count
			// or filter error.
			string diagnosticCategory = GetDiagnosticLogCategory(category);
			ValidateLogListArguments(fileNameContains, count);

			FileInfo[] files = GetInstanceLogFiles(diagnosticCategory, fileNameContains);
			// Total reports every matching file, while Count reports only the first count of the
			// newest-first list.
			FileInfo[] selected = files.Take(count).ToArray();

			context.Print(
				$"TdsLogList|Category={diagnosticCategory}|Total={files.Length}|Count={selected.Length}|AppType={App.AppType}|AppId={App.AppId}");
			foreach (FileInfo file in selected)
			{
				context.Print(
					$"TdsLogFile|Name={EncodeLogValue(file.Name)}|Length={file.Length}|LastWriteUtc={file.LastWriteTimeUtc:O}");
			}
		}

		/// <summary>
		/// Prints the last lineCount lines of one log file, optionally only those containing
		/// keyword, read from a bounded tail of the file.
		/// </summary>
		public void LogTail(ExecutionContext context, string category = "Error", string fileName = "",
			int lineCount = 100, string keyword = "")
		{
			string diagnosticCategory = GetDiagnosticLogCategory(category);
			ValidateLogTailArguments(fileName, lineCount, keyword);
			FileInfo file = ResolveInstanceLogFile(diagnosticCategory, fileName);

			// Only a trailing window of the file is read; scanTruncated is true when earlier bytes
			// were left out.
			string content = ReadLogTail(file.FullName, out int bytesRead, out bool scanTruncated);
			string[] allRecognizedLines = SplitLogLines(content);
			List<string> matchedLines = string.IsNullOrEmpty(keyword)
				? new List<string>(allRecognizedLines)
				: allRecognizedLines.Where(line => line.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0)
					.ToList();

			// Keeps the newest lineCount matches, e.g. 150 matches with lineCount 100 skips 50 and
			// prints the last 100; with 30 matches Skip(0) keeps all.
			string[] lines = matchedLines.Skip(Math.Max(0, matchedLines.Count - lineCount)).ToArray();
			// ResultTruncated also covers the case where the file was read whole but more lines
			// matched than were printed.
			bool resultTruncated = scanTruncated || matchedLines.Count > lines.Length;
			context.Print(
				$"TdsLogTail|Category={diagnosticCategory}|File={EncodeLogValue(file.Name)}|Lines={lines.Length}|Matched={matchedLines.Count}|BytesRead={bytesRead}|ScanTruncated={scanTruncated}|ResultTruncated={resultTruncated}");
			foreach (string line in lines)
			{
				context.Print($"TdsLogLine|Data={EncodeLogValue(line)}");
			}
		}

		/// <summary>
		/// Searches one category across this instance's log files for any of the keywords within a
		/// time range and prints one page of match and context records plus a cursor for the next
		/// page.
		/// </summary>
		public async ETTask LogSearch(ExecutionContext context, string category, string[] keywords,
			string startTime = "", string endTime = "", string cursor = "", int matchCount = 50,
			int contextLines = 2)
		{
			string canonicalCategory = GetDiagnosticLogCategory(category);
			ValidateLogSearchArguments(keywords, startTime, endTime, cursor, matchCount, contextLines);
			// Keywords are trimmed and deduplicated case-insensitively, keeping first-seen order,
			// e.g. [" Foo", "foo", "Bar"] becomes ["Foo", "Bar"].
			string[] uniqueKeywords = keywords.Select(keyword => keyword.Trim()).Distinct(StringComparer.OrdinalIgnoreCase)
				.ToArray();
			LogSearchCursor parsedCursor = string.IsNullOrEmpty(cursor) ? null : DecodeLogSearchCursor(cursor);

			// Local time cut to whole seconds, e.g. 14:30:15.678 becomes 14:30:15, which is the
			// default end of the range.
			DateTime now = DateTime.Now;
			DateTime latest = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second,
				DateTimeKind.Unspecified);
			DateTime rangeEnd = ResolveLogSearchTime(endTime, parsedCursor?.EndTicks, latest, nameof(endTime));
			// Without startTime or cursor, the range starts two hours before its end, e.g.
			// 12:30:15 to 14:30:15.
			DateTime rangeStart = ResolveLogSearchTime(startTime, parsedCursor?.StartTicks, rangeEnd.AddHours(-2),
				nameof(startTime));
			if (rangeStart > rangeEnd)
			{
				throw new ArgumentException("日志搜索开始时间不能晚于结束时间。");
			}

			// The key covers category, context size and the keyword list in order, but not
			// matchCount, so a later page may use a different page size.
			string queryKey = BuildLogSearchQueryKey(canonicalCategory, uniqueKeywords, contextLines);
			if (parsedCursor != null && !string.Equals(parsedCursor.QueryKey, queryKey, StringComparison.Ordinal))
			{
				throw new ArgumentException("日志搜索游标与当前类别、关键词或上下文参数不一致。", nameof(cursor));
			}

			LogSearchRequest request = new(canonicalCategory, uniqueKeywords, rangeStart, rangeEnd, parsedCursor,
				matchCount, contextLines, queryKey);
			// The page built by SearchLogPage through Executor.I.Wait is printed as one summary
			// line and then one line per record.
			LogSearchPage page = await Executor.I.Wait(() => SearchLogPage(request), nameof(LogSearch));

			context.Print(
				$"TdsLogSearch|Category={canonicalCategory}|Start={EncodeLogValue(rangeStart.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture))}|End={EncodeLogValue(rangeEnd.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture))}|Matches={page.MatchCount}|Records={page.Records.Count}|Files={page.FilesScanned}|BytesScanned={page.BytesScanned}|Complete={page.Complete}|NextCursor={EncodeLogValue(page.NextCursor)}|BudgetReason={page.BudgetReason}|ContextTruncated={page.ContextTruncated}|FileSetTruncated={page.FileSetTruncated}");
			foreach (LogSearchRecord record in page.Records)
			{
				context.Print(
					$"TdsLogSearchLine|File={EncodeLogValue(record.FileName)}|Line={record.LineNumber}|Time={EncodeLogValue(record.Time)}|Kind={record.Kind}|Match={record.MatchNumber}|Truncated={record.Truncated}|Data={EncodeLogValue(record.Text)}");
			}
		}

		/// <summary>
		/// Matches the six category names case-insensitively after trimming and returns the
		/// capitalized form used in directory and file names; null becomes empty and throws.
		/// </summary>
		private static string GetDiagnosticLogCategory(string category)
		{
			return (category ?? string.Empty).Trim().ToLowerInvariant() switch
			{
				"trace" => "Trace",
				"debug" => "Debug",
				"info" => "Info",
				"warning" => "Warning",
				"error" => "Error",
				"fatal" => "Fatal",
				_ => throw new ArgumentException("日志类别仅支持Trace、Debug、Info、Warning、Error或Fatal。", nameof(category))
			};
		}

		private static void ValidateLogListArguments(string fileNameContains, int count)
		{
			if (count < 1 || count > MaxLogFileCount)
			{
				throw new ArgumentOutOfRangeException(nameof(count), count, $"日志文件数量必须在1至{MaxLogFileCount}之间。");
			}

			if ((fileNameContains?.Length ?? 0) > MaxLogFileFilterLength)
			{
				throw new ArgumentException($"日志文件筛选文本不能超过{MaxLogFileFilterLength}个字符。",
					nameof(fileNameContains));
			}
		}

		private static void ValidateLogTailArguments(string fileName, int lineCount, string keyword)
		{
			if (lineCount < 1 || lineCount > MaxLogLineCount)
			{
				throw new ArgumentOutOfRangeException(nameof(lineCount), lineCount,
					$"日志行数必须在1至{MaxLogLineCount}之间。");
			}

			// 260 characters bounds the file name before ResolveInstanceLogFile checks its shape.
			if ((fileName?.Length ?? 0) > 260)
			{
				throw new ArgumentException("日志文件名不能超过260个字符。", nameof(fileName));
			}

			if ((keyword?.Length ?? 0) > MaxLogKeywordLength)
			{
				throw new ArgumentException($"日志内容筛选文本不能超过{MaxLogKeywordLength}个字符。", nameof(keyword));
			}
		}

		private static void ValidateLogSearchArguments(string[] keywords, string startTime, string endTime,
			string cursor, int matchCount, int contextLines)
		{
			if (keywords == null || keywords.Length < 1 || keywords.Length > 4)
			{
				throw new ArgumentException("日志搜索必须提供1至4个关键词。", nameof(keywords));
			}

			foreach (string keyword in keywords)
			{
				// CR, LF, NUL and 0x1F are refused; 0x1F is the separator used inside query keys
				// and record keys.
				if (string.IsNullOrWhiteSpace(keyword) || keyword.Length > MaxLogKeywordLength ||
				    keyword.IndexOfAny(new[] { '\r', '\n', '\0', '\x1f' }) >= 0)
				{
					throw new ArgumentException($"日志搜索词不能为空、不能包含控制字符且不能超过{MaxLogKeywordLength}个字符。",
						nameof(keywords));
				}
			}

			if ((startTime?.Length ?? 0) > 32 || (endTime?.Length ?? 0) > 32)
			{
				throw new ArgumentException("日志搜索时间文本不能超过32个字符。");
			}

			if ((cursor?.Length ?? 0) > 4096)
			{
				throw new ArgumentException("日志搜索游标不能超过4096个字符。", nameof(cursor));
			}

			if (matchCount < 1 || matchCount > MaxLogSearchMatchCount)
			{
				throw new ArgumentOutOfRangeException(nameof(matchCount), matchCount,
					$"日志搜索命中数量必须在1至{MaxLogSearchMatchCount}之间。");
			}

			if (contextLines < 0 || contextLines > MaxLogSearchContextLines)
			{
				throw new ArgumentOutOfRangeException(nameof(contextLines), contextLines,
					$"日志搜索上下文行数必须在0至{MaxLogSearchContextLines}之间。");
			}
		}

		/// <summary>
		/// Returns the category's .log files that carry this instance's prefix and the optional
		/// name filter, excluding reparse points, sorted newest write first with name descending as
		/// tie-break; a missing directory yields an empty array.
		/// </summary>
		private static FileInfo[] GetInstanceLogFiles(string category, string fileNameContains)
		{
			string directory = GetDiagnosticLogDirectory(category);
			if (!Directory.Exists(directory))
			{
				return Array.Empty<FileInfo>();
			}

			string prefix = GetInstanceLogFilePrefix(category);
			return Directory.EnumerateFiles(directory, "*.log", SearchOption.TopDirectoryOnly)
				.Select(path => new FileInfo(path))
				.Where(file => file.Name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
				.Where(file => string.IsNullOrEmpty(fileNameContains) ||
				               file.Name.IndexOf(fileNameContains, StringComparison.OrdinalIgnoreCase) >= 0)
				.Where(file => (file.Attributes & FileAttributes.ReparsePoint) == 0)
				.OrderByDescending(file => file.LastWriteTimeUtc)
				.ThenByDescending(file => file.Name, StringComparer.OrdinalIgnoreCase)
				.ToArray();
		}

		/// <summary>
		/// A blank name selects the newest file of the category; otherwise the name must be a bare
		/// file name with this instance's prefix and a .log extension.
		/// </summary>
		private static FileInfo ResolveInstanceLogFile(string category, string fileName)
		{
			if (string.IsNullOrWhiteSpace(fileName))
			{
				FileInfo latest = GetInstanceLogFiles(category, string.Empty).FirstOrDefault();
				return latest ?? throw new FileNotFoundException($"当前实例没有{category}日志。");
			}

			// Path.GetFileName must return the name unchanged and no separator or drive colon may
			// appear, so "..\\x.log" or "C:x.log" is refused before any path is built.
			if (!string.Equals(Path.GetFileName(fileName), fileName, StringComparison.Ordinal) ||
			    fileName.IndexOfAny(new[] { '/', '\\', ':' }) >= 0)
			{
				throw new ArgumentException("日志文件参数只能是文件名，不能包含目录或绝对路径。", nameof(fileName));
			}

			string prefix = GetInstanceLogFilePrefix(category);
			if (!fileName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ||
			    !fileName.EndsWith(".log", StringComparison.OrdinalIgnoreCase))
			{
				throw new ArgumentException("日志文件不属于当前服务器实例或指定日志类别。", nameof(fileName));
			}

			string path = Path.Combine(GetDiagnosticLogDirectory(category), fileName);
			FileInfo info = new(path);
			// A name that passes the checks is still refused if the file is absent or is a reparse
			// point.
			if (!info.Exists || (info.Attributes & FileAttributes.ReparsePoint) != 0)
			{
				throw new FileNotFoundException("指定日志文件不存在或不是可读取的普通文件。", fileName);
			}

			return info;
		}

		/// <summary>
		/// Builds the category directory under the log root and throws if the full path leaves the
		/// root or the directory is a reparse point.
		/// </summary>
		private static string GetDiagnosticLogDirectory(string category)
		{
			string root = Path.GetFullPath(App.Options.GetLogFile(string.Empty));
			string directory = Path.GetFullPath(Path.Combine(root, category));
			string rootWithSeparator =
				root.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			if (!directory.StartsWith(rootWithSeparator, StringComparison.OrdinalIgnoreCase))
			{
				throw new InvalidOperationException("日志目录超出Logs根目录。");
			}

			if (Directory.Exists(directory) &&
			    (new DirectoryInfo(directory).Attributes & FileAttributes.ReparsePoint) != 0)
			{
				throw new InvalidOperationException("日志类别目录不能是重解析点或符号链接。");
			}

			return directory;
		}

		private static string GetInstanceLogFilePrefix(string category)
		{
			// D4 pads the app id, e.g. category Error and id 7 give "Error-{AppType}-0007-".
			return $"{category}-{App.AppType}-{App.AppId:D4}-";
		}

		/// <summary>
		/// Reads at most MaxLogScanBytes from the end of the file, sharing it with writers and
		/// deleters, and decodes it as UTF-8.
		/// </summary>
		private static string ReadLogTail(string path, out int bytesRead, out bool truncated)
		{
			using FileStream stream = new(path, FileMode.Open, FileAccess.Read,
				FileShare.ReadWrite | FileShare.Delete, MaxLogScanBytes, FileOptions.SequentialScan);
			long length = stream.Length;
			bytesRead = (int)Math.Min(length, MaxLogScanBytes);
			long start = length - bytesRead;
			// truncated is true whenever the window starts after byte 0, i.e. the file is longer
			// than MaxLogScanBytes.
			truncated = start > 0;
			stream.Seek(start, SeekOrigin.Begin);

			byte[] buffer = new byte[bytesRead];
			int offset = 0;
			// Read may return fewer bytes than asked, so it loops until the buffer is full or the
			// stream ends, and bytesRead is then set to what was actually read.
			while (offset < buffer.Length)
			{
				int count = stream.Read(buffer, offset, buffer.Length - offset);
				if (count <= 0)
				{
					break;
				}

				offset += count;
			}

			bytesRead = offset;
			int contentStart = 0;
			// A window that starts mid-file begins mid-line, so bytes through the first '\n' are
			// dropped; with no '\n' at all the result is an empty string.
			if (truncated)
			{
				while (contentStart < offset && buffer[contentStart] != (byte)'\n')
				{
					++contentStart;
				}

				if (contentStart < offset)
				{
					++contentStart;
				}
			}

			return System.Text.Encoding.UTF8.GetString(buffer, contentStart, offset - contentStart);
		}

		/// <summary>
		/// Normalizes CRLF and lone CR to LF, splits, and drops trailing empty entries, e.g.
		/// "a\r\nb\n\n" gives ["a", "b"] and "" gives an empty array.
		/// </summary>
		private static string[] SplitLogLines(string content)
		{
			string[] parts = content.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
			int count = parts.Length;
			while (count > 0 && parts[count - 1].Length == 0)
			{
				--count;
			}

			if (count == parts.Length)
			{
				return parts;
			}

			Array.Resize(ref parts, count);
			return parts;
		}

		/// <summary>
		/// Scans files newest first and each file from its cursor offset forward, emitting
		/// Before/Match/After records until the match count, byte, time or output budget stops it
		/// or the files run out.
		/// </summary>
		private static LogSearchPage SearchLogPage(LogSearchRequest request)
		{
			LogSearchPage page = new();
			FileInfo[] allFiles = GetInstanceLogFiles(request.Category, string.Empty);
			// Only the newest MaxLogSearchFileCount files are searched; when more exist the page
			// can never be reported complete.
			page.FileSetTruncated = allFiles.Length > MaxLogSearchFileCount;
			FileInfo[] files = allFiles.Take(MaxLogSearchFileCount).ToArray();
			int fileIndex = 0;
			long offset = 0;
			long lineNumber = 0;
			DateTime? inheritedTime = null;
			if (request.Cursor != null)
			{
				// The cursor resumes by file name, so it fails if that file has left the
				// newest-first set.
				fileIndex = Array.FindIndex(files,
					file => string.Equals(file.Name, request.Cursor.FileName, StringComparison.OrdinalIgnoreCase));
				if (fileIndex < 0)
				{
					throw new InvalidOperationException("日志搜索游标指向的文件已不存在或不再属于当前实例。");
				}

				offset = request.Cursor.Offset;
				lineNumber = request.Cursor.LineNumber;
				// Zero ticks encode "no timestamp yet", matching how EncodeLogSearchCursor writes
				// a null time.
				inheritedTime = request.Cursor.LastTimeTicks > 0 ? new DateTime(request.Cursor.LastTimeTicks) : null;
			}

			System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
			while (fileIndex < files.Length)
			{
				FileInfo file = files[fileIndex];
				// A fresh query begins from a file's oldest byte, so its last-write time is a safe lower bound.
				// Continuation queries still decode every record because an earlier match can carry time upward.
				if (offset == 0 && file.LastWriteTime < request.StartTime)
				{
					// Files are ordered newest first, so this stop skips the current file and
					// every older one.
					page.Complete = !page.FileSetTruncated;
					break;
				}

				page.FilesScanned++;
				using FileStream stream = new(file.FullName, FileMode.Open, FileAccess.Read,
					FileShare.ReadWrite | FileShare.Delete, 65536, FileOptions.SequentialScan);
				// An offset beyond the current length means the file shrank since the cursor was
				// issued.
				if (offset < 0 || offset > stream.Length)
				{
					throw new InvalidOperationException("日志搜索游标偏移已经失效，日志文件可能被替换或截断。");
				}

				stream.Seek(offset, SeekOrigin.Begin);
				using StreamReader reader = new(stream, new System.Text.UTF8Encoding(false, true), offset == 0, 65536,
					true);
				// before holds the last ContextLines in-range records; afterRemaining counts After
				// lines still owed to match activeMatchNumber.
				Queue<LogSearchRecord> before = new(request.ContextLines);
				int afterRemaining = 0;
				int activeMatchNumber = 0;
				bool fileFinished = false;

				while (true)
				{
					// Budgets are checked only when no After-context is owed, so a match's
					// trailing context is not split across pages.
					if (afterRemaining == 0 &&
					    TryStopLogSearch(page, watch, file.Name, offset, lineNumber, inheritedTime, request,
						    out string reason))
					{
						page.BudgetReason = reason;
						return page;
					}

					// The values before the read are kept so a cursor can point back at this
					// line's start with the prior line number and time.
					long lineStart = offset;
					long parsedNumber = lineNumber;
					DateTime? parsedInheritedTime = inheritedTime;
					string line = reader.ReadLine();
					if (line == null)
					{
						fileFinished = true;
						break;
					}

					++lineNumber;
					int rawBytes = System.Text.Encoding.UTF8.GetByteCount(line);
					// StreamReader cannot expose its read-ahead buffer's exact file position. Advance by the
					// raw record length instead; CRLF contributes its final byte and a valid final record can
					// finish exactly at EOF when the writer omitted the trailing newline.
					offset = reader.EndOfStream ? stream.Length : Math.Min(stream.Length, lineStart + rawBytes + Environment.NewLine.Length);
					page.BytesScanned += offset - lineStart;
					// Lines without a leading timestamp inherit the last parsed one, so
					// continuation lines of a record fall in its time range.
					if (TryParseLogTime(line, out DateTime lineTime))
					{
						inheritedTime = lineTime;
					}

					// Anything after EndTime ends this file, and the scan moves to the next older
					// file.
					if (inheritedTime.HasValue && inheritedTime.Value > request.EndTime)
					{
						fileFinished = true;
						break;
					}

					// Incomplete prefixes cannot create a safe Before/Match/After boundary. Clear them until one
					// valid timestamp line enters the requested time range.
					if (inheritedTime is null || inheritedTime.Value < request.StartTime)
					{
						before.Clear();
						continue;
					}

					bool isMatch = request.Keywords.Any(keyword =>
						line.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0);
					LogSearchRecord record =
						CreateLogSearchRecord(file.Name, lineNumber, inheritedTime, line);
					// The first match past the page limit is not emitted; the cursor points at its
					// start so the next page re-reads it.
					if (isMatch && page.MatchCount >= request.MatchCount)
					{
						// A lookahead match begins the next page. Do not cut its inherited before-context.
						page.ContextTruncated = afterRemaining > 0;
						page.BudgetReason = "matches";
						page.NextCursor = EncodeLogSearchCursor(request, file.Name, lineStart, parsedNumber,
							parsedInheritedTime);
						return page;
					}

					if (isMatch)
					{
						// Emit context as an atomic Before/Match block. If the remaining page cannot contain
						// its required context window, keep it for the next page instead of violating chronology.
						List<LogSearchRecord> group = before
							.Select(item => item.WithKind("B", page.MatchCount + 1)).ToList();
						group.Add(record.WithKind("M", page.MatchCount + 1));
						// A rejected group leaves the match uncounted and the cursor at its line,
						// so the next page starts with it.
						if (!TryAddLogSearchRecords(page, group))
						{
							page.ContextTruncated = true;
							page.BudgetReason = "output";
							page.NextCursor = EncodeLogSearchCursor(request, file.Name, lineStart, parsedNumber,
								parsedInheritedTime);
							return page;
						}
						page.MatchCount++;
						activeMatchNumber = page.MatchCount;
						afterRemaining = request.ContextLines;
					}
					else if (afterRemaining > 0)
					{
						// After-context belongs to the match currently emitting it.
						LogSearchRecord afterRecord = record.WithKind("A", activeMatchNumber);
						// If an After line does not fit, the rest of that match's context is
						// abandoned but the scan goes on.
						if (!TryAddLogSearchRecords(page, new[] { afterRecord }))
						{
							page.ContextTruncated = true;
							afterRemaining = 0;
						}
						else
						{
							afterRemaining--;
						}
					}

					// The current line enters before even when it matched, so it can serve as
					// Before context of a following match.
					if (request.ContextLines > 0)
					{
						before.Enqueue(record);
						while (before.Count > request.ContextLines)
						{
							before.Dequeue();
						}
					}

					// With the match limit met and After-context done, the file is left unfinished
					// and the cursor below resumes at the next line.
					if (page.MatchCount >= request.MatchCount && afterRemaining == 0)
					{
						break;
					}
				}

				if (!fileFinished)
				{
					page.BudgetReason = "matches";
					page.NextCursor = EncodeLogSearchCursor(request, file.Name, offset, lineNumber, inheritedTime);
					return page;
				}

				fileIndex++;
				offset = 0;
				lineNumber = 0;
				inheritedTime = null;
			}

			// Reaching the end of the file list is complete only when no files were cut by
			// MaxLogSearchFileCount.
			page.Complete = !page.FileSetTruncated;
			if (!page.Complete)
			{
				page.BudgetReason = "files";
			}

			return page;
		}

		/// <summary>
		/// Checks the byte budget before the time budget and, when either is exceeded, records a
		/// cursor at the current position and reports the reason.
		/// </summary>
		private static bool TryStopLogSearch(LogSearchPage page, System.Diagnostics.Stopwatch watch, string fileName,
			long offset, long lineNumber, DateTime? inheritedTime, LogSearchRequest request, out string reason)
		{
			reason = null;
			if (page.BytesScanned >= MaxLogSearchBytes)
			{
				reason = "bytes";
			}
			else if (watch.ElapsedMilliseconds >= MaxLogSearchMilliseconds)
			{
				reason = "time";
			}

			if (reason == null)
			{
				return false;
			}

			// Only checkpoints are valid resume positions; all open before-context groups are abandoned.
			page.NextCursor = EncodeLogSearchCursor(request, fileName, offset, lineNumber, inheritedTime);
			return true;
		}

		/// <summary>
		/// Adds a group only if all its not-yet-emitted records fit the output budget; records are
		/// keyed by file, line and kind, so the same line may appear once as B, M and A.
		/// </summary>
		private static bool TryAddLogSearchRecords(LogSearchPage page, IEnumerable<LogSearchRecord> records)
		{
			// ToArray forces the Where, so each key is added exactly once before the size is
			// checked.
			LogSearchRecord[] newRecords = records.Where(record =>
				page.RecordKeys.Add($"{record.FileName}\x1f{record.LineNumber}\x1f{record.Kind}")).ToArray();
			int size = newRecords.Sum(record =>
				MaxLogFileFilterLength + System.Text.Encoding.UTF8.GetByteCount(record.Text) * 4 / 3);
			if (page.OutputBytes + size > MaxLogSearchOutputBytes)
			{
				// Keys of a rejected group are removed so RecordKeys holds only records actually
				// in the page.
				foreach (LogSearchRecord record in newRecords)
				{
					page.RecordKeys.Remove($"{record.FileName}\x1f{record.LineNumber}\x1f{record.Kind}");
				}

				return false;
			}

			// Records are added only after an atomic match/context group reserves every byte it needs.
			page.Records.AddRange(newRecords);
			page.OutputBytes += size;
			return true;
		}

		/// <summary>
		/// Cuts overlong text to MaxLogSearchLineLength plus an ellipsis and formats the time like
		/// the log prefix; kind and match number stay blank until WithKind sets them.
		/// </summary>
		private static LogSearchRecord CreateLogSearchRecord(string fileName, long lineNumber, DateTime? time,
			string text)
		{
			bool truncated = text.Length > MaxLogSearchLineLength;
			if (truncated)
			{
				text = text.Substring(0, MaxLogSearchLineLength) + "…";
			}

			return new LogSearchRecord(fileName, lineNumber,
				time?.ToString("yyyy-MM-dd HH:mm:ss.ffff", System.Globalization.CultureInfo.InvariantCulture) ??
				string.Empty, string.Empty, 0, truncated, text);
		}

		private static bool TryParseLogTime(string line, out DateTime time)
		{
			time = default;
			// The pattern is exactly 24 characters, so only the first 24 characters of a line are
			// parsed as its timestamp.
			return line.Length >= 24 && DateTime.TryParseExact(line.Substring(0, 24), "yyyy-MM-dd HH:mm:ss.ffff",
				System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None,
				out time);
		}

		/// <summary>
		/// A cursor's time wins; an explicit value given together with a cursor must equal it,
		/// otherwise the call throws.
		/// </summary>
		private static DateTime ResolveLogSearchTime(string value, long? cursorTicks, DateTime fallback, string name)
		{
			if (cursorTicks.HasValue)
			{
				DateTime cursorTime = new(cursorTicks.Value);
				if (!string.IsNullOrWhiteSpace(value) && ParseLogSearchTime(value, name) != cursorTime)
				{
					throw new ArgumentException("日志搜索游标与当前时间范围不一致。", name);
				}

				return cursorTime;
			}

			return string.IsNullOrWhiteSpace(value) ? fallback : ParseLogSearchTime(value, name);
		}

		private static DateTime ParseLogSearchTime(string value, string name)
		{
			string[] formats = { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-ddTHH:mm:ss" };
			if (!DateTime.TryParseExact(value, formats, System.Globalization.CultureInfo.InvariantCulture,
				    System.Globalization.DateTimeStyles.None, out DateTime time))
			{
				throw new ArgumentException("日志搜索时间必须使用yyyy-MM-dd HH:mm:ss格式。", name);
			}

			// Both accepted formats parse into Unspecified kind, comparable with log timestamps
			// and with the default end time.
			return DateTime.SpecifyKind(time, DateTimeKind.Unspecified);
		}

		private static string BuildLogSearchQueryKey(string category, string[] keywords, int contextLines)
		{
			// Category, context lines and keywords are joined with 0x1E and 0x1F separators, which
			// validation keeps out of keywords.
			return EncodeLogValue($"{category}\x1e{contextLines}\x1e{string.Join("\x1f", keywords)}");
		}

		private static string EncodeLogSearchCursor(LogSearchRequest request, string fileName, long offset,
			long lineNumber, DateTime? lastTime)
		{
			// The cursor payload is newline-joined fields: format "1", query key, start ticks, end
			// ticks, file name, offset, line number and last-time ticks (0 when none).
			string payload = string.Join("\n", "1", request.QueryKey, request.StartTime.Ticks, request.EndTime.Ticks,
				EncodeLogValue(fileName), offset, lineNumber, lastTime?.Ticks ?? 0);
			return EncodeLogValue(payload);
		}
	}
}
