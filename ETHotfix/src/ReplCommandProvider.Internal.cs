/*
 * Helpers for the REPL command provider that act on a single role: checking that its file can be
 * fetched, resetting team slot 49 and maze data, running work between a player's BeginAction and
 * EndAction, sending mail attachments through the admin web API, and moving a role to another
 * account. The checking and mail helpers take a shared failure DData and store each failed result
 * under the role name, so a caller can loop over many roles and report afterward.
 */
using System;
using System.Text.Json;
using System.Runtime.ExceptionServices;
using System.Threading;
using MongoDB.Driver;
using ETModel;

namespace ETHotfix
{
    using WebResult = AdminResult;

    public partial class ReplCommandProvider : AReplCommandProvider
    {
        /// <summary>
        /// 检测角色冻结状态
        /// </summary>
        /// <param name="role"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        async ETTask InternalCheckRoleState(ExecutionContext context, string role, int dist, DData failure)
        {
            // Only success matters here; the fetched file is discarded.
            var result = await InternalGetRoleFileByName(context, role, dist);
            if (!WebResult.IsSuccess(result))
            {
                // The whole error result is stored, keyed by the role name passed in.
                failure.Set(role, result);
                return;
            }
        }

        /// <summary>
        /// 重置角色占星玩法数据
        /// </summary>
        /// <param name="role"></param>
        async ETTask InternalReloadRoleTask(Role role, ExecutionContext context)
        {
            // 清除角色数据
            role.Teams.Drop(49);
            // Drop runs first, so the copy from the PVE team fills slot 49 after its old contents
            // are removed.
            role.Teams.CopyFromPve(49, true);

            await role.MazeInfo.RefreshData(role.Player);

            context.Print($"占星玩法重置：{role.Guid}:{role.Name}");
        }

        /// <summary>
        /// 离线/在线执行指定操作
        /// </summary>
        /// <param name="role">玩家</param>
        /// <param name="action">要执行的操作</param>
        /// <returns></returns>
        async ETTask InternalExecInRole(Role role, Func<Role, ETTask> action)
        {
            var player = role.Player;

            // BeginAction is paired with EndAction in the finally below, so it ends even when the
            // action throws.
            player.BeginAction(false);

            try
            {
                await action(role);
            }
            finally
            {
                await player.EndAction(false);
            }
        }

        /// <summary>
        /// 离线/在线执行指定操作
        /// </summary>
        /// <param name="role">玩家</param>
        /// <param name="actionName">操作名称</param>
        /// <param name="action">要执行的操作</param>
        /// <returns></returns>
        async ETTask InternalExecInRole(Role role, string actionName, Func<Role, ETTask> action)
        {
            var player = role.Player;

            player.BeginAction(false);

            // Remembers whether the action failed, so the finally can choose which error to
            // surface.
            Exception exception = null;
            try
            {
                await action(role);
            }
            catch (Exception e)
            {
                exception = e;
                throw;
            }
            finally
            {
                try
                {
                    await player.EndAction(false);
                }
                catch (Exception e)
                {
                    // With no earlier failure an EndAction error is rethrown; otherwise it is only
                    // logged, since throwing from finally would replace the action's exception
                    // rethrown above.
                    if (exception is null)
                        throw;
                    player.LogError($"RUN2结束玩家操作失败，操作：{actionName}，异常：{e}");
                }
            }
        }

        /// <summary>
        /// 立即执行指定操作
        /// </summary>
        /// <param name="action">要执行的操作</param>
        /// <returns></returns>
        async ETTask InternalExecInRole(Role role, Action<Role> action)
        {
            // This synchronous overload hands the action to ExecuteAction instead of wrapping it
            // in BeginAction/EndAction here.
            await role.Player.ExecuteAction(action);
        }

        /// <summary>
        /// 发送邮件（将附件全部发送至玩家）
        /// </summary>
        async ETTask InternalSendMailRoleAttach(DData args, DData failure)
        {
            DData result = await WebAdminApi.Call("SendMailRoleAttach", args);
            if (!WebResult.IsSuccess(result))
            {
                // If args has no "role" entry, the query's default of null becomes the key.
                failure.Set(args.QueryString("role", null), result);
                return;
            }
        }

        /// <summary>
        /// 修改玩家角色账号
        /// </summary>
        /// <param name="role"></param>
        /// <param name="newAccount"></param>
        async ETTask InternalUpdateRoleAccount(Role role, string newAccount, ExecutionContext context)
        {
            var data = new DData("account", newAccount);
            var res = await LoginComponentSystem.CMD_ACCOUNT_TRANSFER(SingleComponent<LoginComponent>.Instance, role, data);
            // The transfer outcome is only printed to the REPL and never thrown.
            if (!ErrType.IsSuccess(res))
                context.Print($"[{App.Name}-{role.Name}-{role.Guid}] 角色转移至账号 {newAccount} 失败: {ErrType.GetErrorDesc(res)}");
            else
                context.Print($"[{App.Name}-{role.Name}-{role.Guid}] 角色成功转移至账号 {newAccount}");
        }
    }
}
