/*
 * Exposes admin console commands for running game districts. The commands cover district state and
 * priority, reloads and shutdowns, horn broadcasts, mail to roles or districts, role data export,
 * role names, fake money, and white and black lists. Most methods call AssertM and then forward an
 * action name with a DData payload to WebAdminApi.Invoke; a few go through the
 * AdminServerComponent or ManagerServerComponent singletons instead. Many commands come in pairs:
 * the single form sends "dist" or "role", and the batch form uses an action name ending in "Batch"
 * with a "list" key. The JSON mail and role file commands run their work concurrently through
 * MultiTask and gather per-item failures into one shared DData.
 */
using System;
using System.Text;
using System.IO;
using ETModel;

namespace ETHotfix
{
	public partial class ReplCommandProvider : AReplCommandProvider
	{
		/// <summary>
		/// Turns an opaque cursor back into a LogSearchCursor. The cursor is Base64 over UTF-8 text
		/// with exactly eight newline-separated fields, and the first field is a version that must
		/// be "1". Fields 2, 3, 5, 6 and 7 are parsed as longs with the invariant culture. Field 4
		/// is itself Base64 encoded, so it may contain newlines without breaking the split.
		/// </summary>
		private static LogSearchCursor DecodeLogSearchCursor(string cursor)
		{
			try
			{
				// Decoding comes first, so an invalid Base64 outer string fails with
				// FormatException before any field is checked.
				string[] parts = DecodeLogValue(cursor).Split('\n');
				// A wrong field count or an unknown version is thrown as FormatException, so it
				// reaches the same wrapping catch as a parse failure.
				if (parts.Length != 8 || parts[0] != "1")
				{
					throw new FormatException();
				}
				// long.Parse rejects values outside the long range with OverflowException, and
				// that is also caught below.
				return new LogSearchCursor(parts[1], long.Parse(parts[2], System.Globalization.CultureInfo.InvariantCulture), long.Parse(parts[3], System.Globalization.CultureInfo.InvariantCulture), DecodeLogValue(parts[4]), long.Parse(parts[5], System.Globalization.CultureInfo.InvariantCulture), long.Parse(parts[6], System.Globalization.CultureInfo.InvariantCulture), long.Parse(parts[7], System.Globalization.CultureInfo.InvariantCulture));
			}
			catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is OverflowException)
			{
				// Base64, parse, range and null-argument failures all become one ArgumentException
				// that names the cursor parameter and keeps the original as the inner exception;
				// other exception types pass through unchanged.
				throw new ArgumentException("日志搜索游标格式无效。", nameof(cursor), ex);
			}
		}

		/// <summary>
		/// Inverse of EncodeLogValue: Base64 text back to a UTF-8 string. Invalid Base64 throws
		/// FormatException and null throws ArgumentNullException, both of which
		/// DecodeLogSearchCursor catches.
		/// </summary>
		private static string DecodeLogValue(string value)
		{
			return Encoding.UTF8.GetString(Convert.FromBase64String(value));
		}

		private static string EncodeLogValue(string value)
		{
			// A null value is encoded as the empty string, so decoding it later yields "" and not
			// null.
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(value ?? string.Empty));
		}

		/// <summary>
		/// Goes through the AdminServerComponent singleton rather than WebAdminApi; OpenDist and
		/// ReadyDist are thin wrappers that pass ServerState constants.
		/// </summary>
		public ETTask<string> SetDistState(int distId, int state)
		{
			AssertM();
			return AdminServerSystem.SetDistState(SingleComponent<AdminServerComponent>.Instance, distId, state);
		}
		public ETTask<string> OpenDist(int distId)
		{
			return SetDistState(distId, ServerState.Open);
		}
		public ETTask<string> ReadyDist(int distId)
		{
			return SetDistState(distId, ServerState.Ready);
		}

		/// <summary>
		/// The two EnableDist overloads differ only in target: one district under "dist", or an
		/// array under "list" with the batch action.
		/// </summary>
		public ETTask<string> EnableDist(int dist, bool enable=true)
		{
			AssertM();
			return 	WebAdminApi.Invoke("SetEnableDist", new DData("dist", dist, "active", enable));
		}

		public ETTask<string> EnableDist(int[] dists, bool enable=true)
		{
			AssertM();
			return 	WebAdminApi.Invoke("SetEnableDistBatch", new DData("list", dists, "active", enable));
		}

		public ETTask<string> SetMaxRegister(int dist, int num)
		{
			AssertM();
			return 	WebAdminApi.Invoke("SetMaxRegister", new DData("dist", dist, "num", num));
		}

		public ETTask<string> SetMaxRegister(int[] dists, int num)
		{
			AssertM();
			return 	WebAdminApi.Invoke("SetMaxRegisterBatch", new DData("list", dists, "num", num));
		}

		public ETTask<string> SetBattlePriority(int battleType, int priority)
		{
			AssertM();
			return 	WebAdminApi.Invoke("SetBattlePriority", new DData("type", battleType, "priority", priority));
		}

		public ETTask<string> SetBattlePriorityAging(int second)
		{
			AssertM();
			return 	WebAdminApi.Invoke("SetBattlePriorityAging", new DData("second", second));
		}

		public ETTask<string> SetDistPriority(int dist, int priority)
		{
			AssertM();
			return 	WebAdminApi.Invoke("SetDistPriority", new DData("dist", dist, "value", priority));
		}

		public ETTask<string> SetDistPriority(int[] dists, int priority)
		{
			AssertM();
			return 	WebAdminApi.Invoke("SetDistPriorityBatch", new DData("list", dists, "value", priority));
		}

		/// <summary>
		/// Busy is priority 1 in the SetDistPriority scheme. Recommended districts are mapped to 10
		/// or above, so the two ranges do not overlap for non-negative input.
		/// </summary>
		public ETTask<string> SetDistBusy(int dist)
		{
			return 	SetDistPriority(dist, 1);
		}

		public ETTask<string> SetDistBusy(int[] dists)
		{
			return 	SetDistPriority(dists, 1);
		}

		public ETTask<string> SetDistRecommend(int dist, int priority=0)
		{
			// Maps the caller's priority into the recommend range: 0 becomes 10, 5 becomes 15, and
			// any negative value becomes 0 rather than going below the busy value.
			priority = priority<0?0:priority + 10;
			return SetDistPriority(dist, priority);
		}
      
		public ETTask<string> SetDistRecommend(int[] dists, int priority = 0)
        {
	        priority = priority<0?0:priority+10;
	        return SetDistPriority(dists, priority);
        }
      
		public ETTask<string> ReloadAll()
		{
			AssertM();
			return AdminServerSystem.Reload(SingleComponent<AdminServerComponent>.Instance);
		}
    
		/// <summary>
		/// distId is forwarded unchanged; the default of 0 is interpreted by
		/// AdminServerSystem.ReloadDist.
		/// </summary>
		public ETTask<string> ReloadDist(int distId = 0)
		{
			AssertM();
			return 	AdminServerSystem.ReloadDist(SingleComponent<AdminServerComponent>.Instance, distId);
		}
    
		/// <summary>
		/// Shuts down the remote servers through AdminServerComponent and, only when self is true,
		/// this process's ServerStateComponent afterwards.
		/// </summary>
		public async ETTask ShutdownAll(bool self = true)
		{
			AssertM();
			// Awaited before the local shutdown starts. If this call throws, the local shutdown is
			// skipped because the exception propagates out of the method.
			await 	AdminServerSystem.Shutdown(SingleComponent<AdminServerComponent>.Instance);
			if (self)
			{
				await 	ServerStateComponentSystem.Shutdown(SingleComponent<ServerStateComponent>.Instance);
			}
		}
    
		public ETTask<string> ShutdownDist(int distId = 0)
		{
			AssertM();
			return 	AdminServerSystem.ShutdownDist(SingleComponent<AdminServerComponent>.Instance, distId);
		}

		/// <summary>
		/// These query commands return DData or string from ManagerServerComponent directly,
		/// without going through WebAdminApi.
		/// </summary>
		public ETTask<DData> GetDisableDists()
		{
			AssertM();
			return 	ManagerServerSystem.GetDisableDists(SingleComponent<ManagerServerComponent>.Instance);
		}

		public ETTask<string> GetDistState(int dist)
		{
			AssertM();
			return 	ManagerServerSystem.GetDistState(SingleComponent<ManagerServerComponent>.Instance, dist);
		}

		/// <summary>
		/// The array overload returns a DData where the single-district overload returns a string,
		/// so callers get different result shapes.
		/// </summary>
		public ETTask<DData> GetDistState(int[] dists)
		{
			AssertM();
			return 	ManagerServerSystem.GetDistState(SingleComponent<ManagerServerComponent>.Instance, dists);
		}

		public ETTask<DData> GetDistsOfState(int state)
		{
			AssertM();
			return 	ManagerServerSystem.GetDistsOfState(SingleComponent<ManagerServerComponent>.Instance, state);
		}
      
		public ETTask<DData> GetDistsNonState(int state)
		{
			AssertM();
			return 	ManagerServerSystem.GetDistsNonState(SingleComponent<ManagerServerComponent>.Instance, state);
		}
	
		public ETTask<DData> GetFailDists()
		{
			AssertM();
			return 	ManagerServerSystem.GetFailDists(SingleComponent<ManagerServerComponent>.Instance);
		}

		public ETTask<DData> GetFailServers()
		{
			AssertM();
			return 	ManagerServerSystem.GetFailServers(SingleComponent<ManagerServerComponent>.Instance);
		}

		public ETTask<string> SendDistHorn(string content)
		{
			AssertM();
			// "list" is set to null instead of a district array, the same shape the district-less
			// mail path uses in SendDistMail(builder).
			return 	WebAdminApi.Invoke("SendHornDistBatch", new DData("list", null, "content", content));
		}

		/// <summary>
		/// Schedules a repeating horn. beginTime is converted to a game timestamp by
		/// DateMgr.Game.GetTime; interval and limit are forwarded unchanged.
		/// </summary>
		public ETTask<string> AddHornTask(string content, string beginTime, int interval, int limit)
		{
			AssertM();
			// Sized for the five keys set below.
			var param = new DData(5);
			param.Set("begin", DateMgr.Game.GetTime(beginTime));
			param.Set("interval", interval);
			param.Set("limit", limit);
			param.Set("content", content);
			param.Set("list", null);

			return	WebAdminApi.Invoke("AddHornTask", param);
		}
      
		public ETTask<string> DelHornTask(long id)
		{
			AssertM();
			return 	WebAdminApi.Invoke("DelHornTask", new DData("id", id));
		}

		/// <summary>
		/// Builds the localized maintenance notice from time and schedules it as a horn task.
		/// </summary>
		public ETTask<string> AddMaintainHornTask(string time, string startTime, int times = 6, int interval = 600)
		{
			string content = App.JoinLocalize("$Mail_MainNoticeContent", time);
			// Argument order differs from this method's own parameters: times becomes
			// AddHornTask's limit and interval stays the interval, giving 6 broadcasts 600 apart
			// by default.
			return AddHornTask(content, startTime, interval, times);
		}

		public ETTask<string> SendMaintainHorn(string time)
		{
			string content = App.JoinLocalize("$Mail_MainNoticeContent", time);
			return SendDistHorn(content);
		}

		/// <summary>
		/// The title is passed as a $-prefixed key, while the content is produced by
		/// App.JoinLocalize with the time filled in.
		/// </summary>
		public ETTask<string> SendMaintainMail(string time)
		{
			string title = "$Mail_MainNoticeTitle";
			string content = App.JoinLocalize("$Mail_MainNoticeContent", time);
			var builder = WebAdminApi.CreateMail(title, content);
			// Builder options are chained before sending. The resulting mail has no attachment, so
			// SendDistMail(builder) picks the message action.
			builder.SetRoleCreated().SetKeepMailTime();
			return SendDistMail(builder);
		}

		/// <summary>
		/// Forwards type as a mail config id: SendDistMail(int) calls SendDistMail(0, id), which
		/// invokes SendMailDistConfig with dist 0.
		/// </summary>
		public ETTask<string> SendMaintainBonus(int type)
		{
			return SendDistMail(type);
		}

		/// <summary>
		/// Sends a configured mail by id to one role; the array overload below uses the batch
		/// action with "list".
		/// </summary>
		public ETTask<string> SendRoleMail(string role, int id, int dist = 0)
		{
			AssertM();
			return WebAdminApi.Invoke("SendMailRoleConfig", new DData("role", role, "id", id, "dist", dist));
		}

		public ETTask<string> SendRoleMail(string[] roles, int id, int dist = 0)
		{
			AssertM();
			return WebAdminApi.Invoke("SendMailRoleConfigBatch", new DData("list", roles, "id", id, "dist", dist));
		}
      
		public ETTask<string> SendRoleMail(string role, string title, string content, int dist = 0)
		{
			AssertM();
			return WebAdminApi.Invoke("SendMailRoleMessage", new DData("role", role, "title", title, "content", content, "dist", dist));
		}
      
		public ETTask<string> SendRoleMail(string[] roles, string title, string content, int dist = 0)
		{
			AssertM();
			return WebAdminApi.Invoke("SendMailRoleMessageBatch", new DData("list", roles, "title", title, "content", content, "dist", dist));
		}
		
		public ETTask<string> SendRoleMail(string role, string title, string content, int[] bonusList, int dist = 0)
		{
			AssertM();
			DData[] attach = BonusInfos.ToBonus(bonusList);
			return WebAdminApi.Invoke("SendMailRoleAttach", new DData("role", role, "title", title, "content", content, "attach", attach, "dist", dist));
		}

		public ETTask<string> SendRoleMail(string[] roles, string title, string content, int[] bonusList, int dist = 0)
		{
			AssertM();
			DData[] attach = BonusInfos.ToBonus(bonusList);
			return WebAdminApi.Invoke("SendMailRoleAttachBatch", new DData("list", roles, "title", title, "content", content, "attach", attach, "dist", dist));
		}

		/// <summary>
		/// Picks the action from the payload: the attach action when bonusList has at least one
		/// entry, otherwise the message action. "time" is added only for a non-empty sendTime.
		/// </summary>
		public ETTask<string> SendRoleMail(string role, string title, string content, string sendTime, int[] bonusList, int dist = 0)
		{
			AssertM();
			var param = new DData();
			param.Set("role", role);
			param.Set("title", title);
			param.Set("content", content);
			if (!string.IsNullOrEmpty(sendTime))
			{
				param.Set("time", DateMgr.Game.GetTime(sendTime));
			}
			string action;
			// A null or empty bonusList adds no "attach" key, so the server receives a plain
			// message request.
			if (bonusList != null && bonusList.Length > 0)
			{
				DData[] attach = BonusInfos.ToBonus(bonusList);
				param.Set("attach", attach);
				action = "SendMailRoleAttach";
			}
			else
			{
				action = "SendMailRoleMessage";
			}
			param.Set("dist", dist);
			return WebAdminApi.Invoke(action, param);
		}

		/// <summary>
		/// Batch twin of the overload above; it differs only in the "list" key and the Batch action
		/// names.
		/// </summary>
		public ETTask<string> SendRoleMail(string[] roles, string title, string content, string sendTime, int[] bonusList, int dist = 0)
		{
			AssertM();
			var param = new DData();
			param.Set("list", roles);
			param.Set("title", title);
			param.Set("content", content);
			if (!string.IsNullOrEmpty(sendTime))
			{
				param.Set("time", DateMgr.Game.GetTime(sendTime));
			}
			string action;
			if (bonusList != null && bonusList.Length > 0)
			{
				DData[] attach = BonusInfos.ToBonus(bonusList);
				param.Set("attach", attach);
				action = "SendMailRoleAttachBatch";
			}
			else
			{
				action = "SendMailRoleMessageBatch";
			}
			param.Set("dist", dist);
			return WebAdminApi.Invoke(action, param);
		}

		/// <param name="json">[{"guid":"e4a536139c8dc5172e9e9d4ea5b1e21c","rewards":[{"itemId":1,"count":999}]}]</param>
		public async ETTask<string> SendRoleMail(string title, string content, string sendTime, string json, int dist = 0)
		{
			// Sends per-role reward mail described by JSON. Validation is all-or-nothing: every
			// entry is checked first, and if any entry fails, nothing is sent and the errors are
			// returned keyed by entry index.
			AssertM();
			DData[] entries;
			try
			{
				// A JSON parse error is returned as error 4006 with the exception message, not
				// thrown to the console.
				entries = Serializer.JsonText.ToArray<DData>(json);
			}
			catch (Exception ex)
			{
				return Serializer.JsonText.Serialize(AdminResult.Error(4006, ex.Message));
			}
			// Null or an empty array, such as "[]", returns error 5002.
			if (entries == null || entries.Length < 1)
			{
				return Serializer.JsonText.Serialize(AdminResult.Error(5002));
			}

			// Converted once and shared by every entry; 0 means no "time" key is written, see
			// below.
			int sendTimestamp = string.IsNullOrEmpty(sendTime) ? 0 : DateMgr.Game.GetTime(sendTime);
			var error = new DData();
			var param = new System.Collections.Generic.List<DData>(entries.Length);
			for (int i = 0; i < entries.Length; i++)
			{
				var entry = entries[i];
				// A null array element and a blank guid both produce error 5001 for that index.
				string role = entry?.QueryString("guid");
				if (string.IsNullOrWhiteSpace(role))
				{
					error.Set($"#{i}", AdminResult.Error(5001, "guid为空"));
					continue;
				}
				// Missing or empty "rewards" gives error 2105 carrying the role.
				var rewards = entry.QueryDataArray("rewards");
				if (rewards == null || rewards.Length < 1)
				{
					error.Set($"#{i}", AdminResult.Error(2105, role));
					continue;
				}

				BonusInfos bonusInfos = BonusInfos.Create();
				bool isSuccess = true;
				foreach (var reward in rewards)
				{
					// A null reward or a missing field yields 0 here, which the check below
					// rejects.
					int itemId = reward?.QueryInt("itemId") ?? 0;
					int count =  reward?.QueryInt("count") ?? 0;
					// Only the first bad reward of an entry is recorded, because of the break. For
					// example, rewards with counts 5, 0 and -1 report just the reward with count 0
					// under that entry's index.
					if (itemId <= 0 || count <= 0)
					{
						error.Set($"#{i}", AdminResult.Error(2107, $"{role}:{reward}"));
						isSuccess = false;
						break;
					}
					bonusInfos.AddToClass(itemId, count);
				}
				// Entries with an error are skipped here, and any recorded error stops all sending
				// further down.
				if (isSuccess)
				{
					var data = new DData();
					data.Set("role", role);
					data.Set("title", title);
					data.Set("content", content);
					if (sendTimestamp > 0)
					{
						data.Set("time", sendTimestamp);
					}
					data.Set("attach", bonusInfos.ToArray());
					data.Set("dist", dist);
					param.Add(data);
				}
			}

			// For example, with three entries where #1 lacks a guid, the result is error 4006
			// holding {"#1": 5001}, even though #0 and #2 were valid.
			if (error.Count > 0)
			{
				return Serializer.JsonText.Serialize(AdminResult.Error(4006, error));
			}
			
			// Shared by all concurrent SendMail calls, which record their failures in it.
			DData failure = new DData();
			using (MultiTask task = MultiTask.Create())
			{
				foreach (var data in param)
				{
					// Each built payload becomes one task. task.Run awaits them together, and the
					// using block disposes the MultiTask afterwards.
					task.Add(SendMail(failure, data));
				}
				await task.Run();
			}

			// A partial failure returns AdminResult.Failed wrapping the collected failures; the
			// mails that did succeed are not rolled back.
			if (failure.Count > 0)
			{
				return Serializer.JsonText.Serialize(AdminResult.Error(AdminResult.Failed, failure));
			}
			return Serializer.JsonText.Serialize(AdminResult.Success());
		}

		/// <summary>
		/// Same action selection and optional time as the timed SendRoleMail. Title and content
		/// come from ChargeConfig, with name passed into the content.
		/// </summary>
		public ETTask<string> SendRoleChargeMail(string role, string name, string sendTime, int[] bonusList, int dist = 0)
		{
			AssertM();
			var param = new DData();
			param.Set("role", role);
			param.Set("title", ChargeConfig.GetMailTitle());
			param.Set("content", ChargeConfig.GetMailContent("test123", name));
			if (!string.IsNullOrEmpty(sendTime))
			{
				param.Set("time", DateMgr.Game.GetTime(sendTime));
			}
			string action;
			if (bonusList != null && bonusList.Length > 0)
			{
				DData[] attach = BonusInfos.ToBonus(bonusList);
				param.Set("attach", attach);
				action = "SendMailRoleAttach";
			}
			else
			{
				action = "SendMailRoleMessage";
			}
			param.Set("dist", dist);
			return WebAdminApi.Invoke(action, param);
		}

		/// <summary>
		/// No target district is given, so the private builder overload sends with a null "list".
		/// </summary>
		public ETTask<string> SendDistMail(string title, string content, int[] bonusList)
		{
			AssertM();
			DData[] attach = BonusInfos.ToBonus(bonusList);
			// ToBonus runs on bonusList unconditionally here, unlike the timed overloads, which
			// attach only a non-empty list.
			var builder = WebAdminApi.CreateEveryoneMail(title, content).SetAttach(attach);
			return SendDistMail(builder);
		}

      
		public ETTask<string> SendDistMail(int dist, string title, string content, int[] bonusList)
		{
			AssertM();
			DData[] attach = BonusInfos.ToBonus(bonusList);
			var builder = WebAdminApi.CreateEveryoneMail(title, content).SetAttach(attach);
			return SendDistMail(dist, builder);
		}
      
		public ETTask<string> SendDistMail(int[] dists, string title, string content, int[] bonusList)
		{
			AssertM();
			DData[] attach = BonusInfos.ToBonus(bonusList);
			var builder = WebAdminApi.CreateEveryoneMail(title, content).SetAttach(attach);
			return SendDistMail(dists, builder);
		}
      
		/// <summary>
		/// The timed overloads set the send time only for a non-empty sendTime and attach only a
		/// non-empty bonusList. HasAttach in the private overloads then selects the message or
		/// attach action.
		/// </summary>
		public ETTask<string> SendDistMail(int dist, string title, string content, string sendTime, int[] bonusList)
		{
			AssertM();
			var builder = WebAdminApi.CreateEveryoneMail(title, content);
			if (!string.IsNullOrEmpty(sendTime))
			{
				builder = builder.SetSendTime(DateMgr.Game.GetTime(sendTime));
			}
			if (bonusList != null && bonusList.Length > 0)
			{
				DData[] attach = BonusInfos.ToBonus(bonusList);
				builder = builder.SetAttach(attach);
			}
			return SendDistMail(dist, builder);
		}

		public ETTask<string> SendDistMail(int[] dists, string title, string content, string sendTime, int[] bonusList)
		{
			AssertM();
			var builder = WebAdminApi.CreateEveryoneMail(title, content);
			if (!string.IsNullOrEmpty(sendTime))
			{
				builder = builder.SetSendTime(DateMgr.Game.GetTime(sendTime));
			}
			if (bonusList != null && bonusList.Length > 0)
			{
				DData[] attach = BonusInfos.ToBonus(bonusList);
				builder = builder.SetAttach(attach);
			}
			return SendDistMail(dists, builder);
		}
      
		/// <summary>
		/// Uses district 0 for the configured mail id.
		/// </summary>
		public ETTask<string> SendDistMail(int id)
		{
			return SendDistMail(0, id);
		}

		public ETTask<string> SendDistMail(int dist, int id)
		{
			AssertM();
			return 	WebAdminApi.Invoke("SendMailDistConfig", new DData("dist", dist, "id", id));
		}
      
		public ETTask<string> SendDistMail(int[] dists, int id)
		{
			AssertM();
			return 	WebAdminApi.Invoke("SendMailDistConfigBatch", new DData("list", dists, "id", id));
		}

		/// <summary>
		/// Same action as the untimed config overload; the only change is an optional "time" key.
		/// </summary>
		public ETTask<string> SendDistMail(int dist, int id, string sendTime)
		{
			AssertM();
			var param = new DData();
			param.Set("dist", dist);
			param.Set("id", id);
			if (!string.IsNullOrEmpty(sendTime))
			{
				param.Set("time", DateMgr.Game.GetTime(sendTime));
			}
			return 	WebAdminApi.Invoke("SendMailDistConfig", param);
		}

		public ETTask<string> SendDistMail(int[] dists, int id, string sendTime)
		{
			AssertM();
			var param = new DData();
			param.Set("list", dists);
			param.Set("id", id);
			if (!string.IsNullOrEmpty(sendTime))
			{
				param.Set("time", DateMgr.Game.GetTime(sendTime));
			}
			return 	WebAdminApi.Invoke("SendMailDistConfigBatch", param);
		}
      
		/// <summary>
		/// The three private overloads export the builder, add a target, and choose the action from
		/// HasAttach. This one targets a null "list"; the others target one "dist" or a "list"
		/// array.
		/// </summary>
		private ETTask<string> SendDistMail(WebAdminApi.MailBuilder builder)
		{
			AssertM();
			var param = builder.Export();
			param.Set("list", null);
			// Without an attachment the message action is used, so an attach-less mail never goes
			// to an attach endpoint.
			if (!builder.HasAttach())
			{
				return WebAdminApi.Invoke("SendMailDistMessageBatch", param);
			}
			return WebAdminApi.Invoke("SendMailDistAttachBatch", param);
		}

		private ETTask<string> SendDistMail(int dist, WebAdminApi.MailBuilder builder)
		{
			AssertM();
			var param = builder.Export();
			param.Set("dist", dist);
			if (!builder.HasAttach())
			{
				return WebAdminApi.Invoke("SendMailDistMessage", param);
			}
			return WebAdminApi.Invoke("SendMailDistAttach", param);
		}

		private ETTask<string> SendDistMail(int[] dists, WebAdminApi.MailBuilder builder)
		{
			AssertM();
			var param = builder.Export();
			param.Set("list", dists);
			if (!builder.HasAttach())
			{
				return WebAdminApi.Invoke("SendMailDistMessageBatch", param);
			}
			return WebAdminApi.Invoke("SendMailDistAttachBatch", param);
		}

		/// <summary>
		/// Exports several roles concurrently. Failures from GetSaveRoleFile collect in failure,
		/// which is returned as raw JSON, not wrapped in an AdminResult.
		/// </summary>
		public async ETTask<string> GetRoleFile(AReplCommandProvider.ExecutionContext context, string[] roles, int dist = 0)
		{
			AssertM();
			DData failure = new DData();
			using (MultiTask task = MultiTask.Create())
			{
				foreach (var role in roles)
				{
					task.Add(GetSaveRoleFile(context, failure, role, dist));
				}
				await task.Run();
			}

			// An empty failure object means every role succeeded, and a plain success result is
			// returned.
			if (failure.Count > 0)
			{
				return Serializer.JsonText.Serialize(failure);
			}
			return Serializer.JsonText.Serialize(AdminResult.Success());
		}

		/// <summary>
		/// Single-role export. A failed call returns the server's full result; a successful one
		/// returns a fresh success result, not the payload.
		/// </summary>
		public async ETTask<string> GetRoleFile(AReplCommandProvider.ExecutionContext context, string role, int dist = 0)
		{
			AssertM();
			var result = await InternalGetRoleFile(context, role, dist);
			if (!AdminResult.IsSuccess(result))
			{
				return Serializer.JsonText.Serialize(result);
			}
			return Serializer.JsonText.Serialize(AdminResult.Success());
		}

		/// <summary>
		/// Fetches the role data and, on success only, writes it to disk and prints the path. The
		/// result is returned unchanged in both cases.
		/// </summary>
		private async ETTask<DData> InternalGetRoleFile(AReplCommandProvider.ExecutionContext context, string role, int dist)
		{
			var result = await WebAdminApi.Call("GetRoleFile", new DData("role", role, "dist", dist));
			if (AdminResult.IsSuccess(result))
			{
				var data = result.QueryData("data");
				// The path depends only on the role identifier, so a repeat export of the same
				// role overwrites the earlier file.
				string file = App.Options.GetRoleFile(role);
				// The "data" section is serialized indented; File.WriteAllTextAsync replaces any
				// existing content.
				await File.WriteAllTextAsync(file, Serializer.JsonText.Serialize(data, true));
				context.Print($"Success export role({role}) data to {file}");
			}
			return result;
		}
		/// <summary>
		/// Parameter order here is dist before names, the reverse of GetRoleFile's role-then-dist
		/// order.
		/// </summary>
		public async ETTask<string> GetRoleFileByName(AReplCommandProvider.ExecutionContext context, int dist, string[] names)
		{
			AssertM();
			DData failure = new DData();
			using (MultiTask task = MultiTask.Create())
			{
				foreach (var name in names)
				{
					task.Add(GetSaveRoleFileByName(context, failure, name, dist));
				}
				await task.Run();
			}

			if (failure.Count > 0)
			{
				return Serializer.JsonText.Serialize(failure);
			}
			return Serializer.JsonText.Serialize(AdminResult.Success());
		}

		public async ETTask<string> GetRoleFileByName(AReplCommandProvider.ExecutionContext context, int dist, string name)
		{
			AssertM();
			var result = await InternalGetRoleFileByName(context, name, dist);
			if (!AdminResult.IsSuccess(result))
			{
				return Serializer.JsonText.Serialize(result);
			}
			return Serializer.JsonText.Serialize(AdminResult.Success());
		}

		private async ETTask<DData> InternalGetRoleFileByName(AReplCommandProvider.ExecutionContext context, string name, int dist)
		{
			// The name is sent under the "role" key, and the server action decides how it is
			// looked up.
			var result = await WebAdminApi.Call("GetRoleFileByName", new DData("role", name, "dist", dist));
			if (AdminResult.IsSuccess(result))
			{
				var data = result.QueryData("data");
				// The file is named after the role name, not a role id, so two names map to two
				// files.
				string file = App.Options.GetRoleFile(name);
				await File.WriteAllTextAsync(file, Serializer.JsonText.Serialize(data, true));
				context.Print($"Success export role({name}) data to {file}");
			}
			return result;
		}
        
		/// <summary>
		/// Name and guid lookups and renames are forwarded unchanged; the batch form uses "list".
		/// </summary>
		public ETTask<string> GetRoleName(string role, int dist = 0)
		{
			AssertM();
			return WebAdminApi.Invoke("GetRoleName", new DData("role", role, "dist", dist));
		}
		
		public ETTask<string> GetRoleName(string[] roles, int dist = 0)
		{
			AssertM();
			return WebAdminApi.Invoke("GetRoleNameBatch", new DData("list", roles, "dist", dist));
		}
		
		public ETTask<string> SetRoleName(string role, string name, int dist = 0)
		{
			AssertM();
			return WebAdminApi.Invoke("SetRoleName", new DData("role", role, "name", name, "dist", dist));
		}

		public ETTask<string> GetRoleGuid(string role, int dist = 0)
		{
			AssertM();
			return WebAdminApi.Invoke("GetRoleGuid", new DData("role", role, "dist", dist));
		}
		
		
		public ETTask<string> SendFakeMoney(string role, int num, string name, int dist = 0)
		{
			AssertM();
			return 	WebAdminApi.Invoke("SendFakeMoney", new DData("role", role, "num", num, "name", name, "dist", dist));
		}
		
		//	role:name:num+role:name:num
		public ETTask<string> SendFakeMoney(string text, int dist = 0) 
		{
			AssertM();
			// Parses entries of the form role:name:num joined by '+'. For example,
			// "r1:n1:100+r2:n2:5" yields two entries, {role r1, name n1, num 100} and {role r2,
			// name n2, num 5}.
			var list = text.Split('+', StringSplitOptions.RemoveEmptyEntries);
			var data= new DData[list.Length];
			for (int i = 0; i < list.Length; i++)
			{
				// Empty segments are dropped and each part is trimmed, so " r1 : n1 : 100 " parses
				// the same as "r1:n1:100".
				var split = list[i].Split(':', StringSplitOptions.RemoveEmptyEntries|StringSplitOptions.TrimEntries);
				// An entry with fewer than three parts throws IndexOutOfRangeException, and a
				// non-numeric num throws from int.Parse. Either way the exception escapes before
				// any request is sent.
				data[i] = new DData("role", split[0], "name", split[1], "num",int.Parse(split[2]));
			}
			return WebAdminApi.Invoke("SendFakeMoneyBatch", new DData("list", data, "dist", dist));
		}
      
		/// <summary>
		/// White list commands pass channel through unchanged; null is the default.
		/// </summary>
		public ETTask<string> AddWhiteUser(string account, string memo = "", string channel = null)
		{
			AssertM();
			return WebAdminApi.Invoke("AddWhiteUser", new DData("account", account, "memo", memo, "channel", channel));
		}
      
		public ETTask<string> AddWhiteUserBatch(string[] accounts, string memo = "", string channel = null)
		{
			AssertM();
			return WebAdminApi.Invoke("AddWhiteUserBatch", new DData("list", accounts, "memo", memo, "channel", channel));
		}

		public ETTask<string> DelWhiteUser(string account, string channel = null)
		{
			AssertM();
			return WebAdminApi.Invoke("DelWhiteUser", new DData("account", account, "channel", channel));
		}
      
		public ETTask<string> DelWhiteUserBatch(string[] accounts, string channel = null)
		{
			AssertM();
			return WebAdminApi.Invoke("DelWhiteUserBatch", new DData("list", accounts, "channel", channel));
		}
      
		public ETTask<string> GetWhiteUserList()
		{
			AssertM();
			return WebAdminApi.Invoke("GetWhiteUserList", new DData());
		}

		/// <summary>
		/// second is sent as "time" without conversion, with -1 as the default. The chat and
		/// by-role variants below use the same payload shape.
		/// </summary>
		public ETTask<string> AddBlackUser(string account, string reason = "", int second = -1, string channel = null)
		{
			AssertM();
			return WebAdminApi.Invoke("AddBlackUser", new DData("account", account, "reason", reason, "time", second, "channel", channel));
		}
      
		public ETTask<string> AddBlackUserBatch(string[] accounts, string reason = "", int second = -1, string channel = null)
		{
			AssertM();
			return WebAdminApi.Invoke("AddBlackUserBatch", new DData("list", accounts, "reason", reason, "time", second, "channel", channel));
		}

		public ETTask<string> DelBlackUser(string account, string channel = null)
		{
			AssertM();
			return WebAdminApi.Invoke("DelBlackUser", new DData("account", account, "channel", channel));
		}
      
		public ETTask<string> DelBlackUserBatch(string[] accounts, string channel = null)
		{
			AssertM();
			return WebAdminApi.Invoke("DelBlackUserBatch", new DData("list", accounts, "channel", channel));
		}



		public ETTask<string> AddBlackChat(string account, string reason = "", int second = -1, string channel = null)
		{
			AssertM();
			return WebAdminApi.Invoke("AddBlackChat", new DData("account", account, "reason", reason, "time", second, "channel", channel));
		}
      
		public ETTask<string> AddBlackChatBatch(string[] accounts, string reason = "", int second = -1, string channel = null)
		{
			AssertM();
			return WebAdminApi.Invoke("AddBlackChatBatch", new DData("list", accounts, "reason", reason, "time", second, "channel", channel));
		}

		public ETTask<string> DelBlackChat(string account, string channel = null)
		{
			AssertM();
			return WebAdminApi.Invoke("DelBlackChat", new DData("account", account, "channel", channel));
		}
      
		public ETTask<string> DelBlackChatBatch(string[] accounts, string channel = null)
		{
			AssertM();
			return WebAdminApi.Invoke("DelBlackChatBatch", new DData("list", accounts, "channel", channel));
		}

		/// <summary>
		/// The by-role black list commands target a role and district instead of an account and
		/// channel.
		/// </summary>
		public ETTask<string> AddBlackUserByRole(string role, string reason = "", int second = -1, int dist = 0)
		{
			AssertM();
			return WebAdminApi.Invoke("AddBlackUserByRole", new DData("role", role, "reason", reason, "time", second, "dist", dist));
		}
      
		public ETTask<string> AddBlackUserByRoleBatch(string[] roles, string reason = "", int second = -1, int dist = 0)
		{
			AssertM();
			return WebAdminApi.Invoke("AddBlackUserByRoleBatch", new DData("list", roles, "reason", reason, "time", second, "dist", dist));
		}

		public ETTask<string> DelBlackUserByRole(string role, int dist = 0)
		{
			AssertM();
			return WebAdminApi.Invoke("DelBlackUserByRole", new DData("role", role, "dist", dist));
		}
      
		public ETTask<string> DelBlackUserByRoleBatch(string[] roles, int dist = 0)
		{
			AssertM();
			return WebAdminApi.Invoke("DelBlackUserByRoleBatch", new DData("list", roles, "dist", dist));
		}
	}
}
