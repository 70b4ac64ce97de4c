/*
 * Asks the connected Android device for the user's consent to a backup and reports the answer
 * through a callback. Check shows a waiting view in the host mask layer. It then starts two DoTask
 * pollers five seconds apart, and each one repeatedly sends an obtainUserConsent request and waits
 * for a reply. A coordinating background task takes the first poller to end and cancels the shared
 * token so the other stops. It merges the results with Allow over Deny over Unknown, closes the
 * view, and shows a notice window on a denial while the device is still connected. Closing the
 * waiting view by hand cancels the same token.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using evritra.mivenor.service.common.log;
using evritra.mivenor.service.framework.devicemgt;
using evritra.mivenor.service.framework.msgConstant;
using evritra.mivenor.service.framework.services.Device;
using evritra.mivenor.service.framework.socket;
using evritra.mivenor.service.evrirex.common.ObtainUserConsent.View;
using evritra.mivenor.service.evrirex.hostproxy;
using static evritra.themes.generic.Component.HostMaskLayerWrapper;
using evritra.themes.generic.Controls;
using evritra.themes.generic.Dialog.Permissions;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using System.Threading;

namespace evritra.mivenor.service.evrirex.common.ObtainUserConsent
{
    public class BackupObtainUserConsent
    {
        /// <summary>
        /// Outcome of one poll; Unknown covers no answer, cancellation, a disconnected device or a
        /// failure, and ends as a false callback.
        /// </summary>
        private enum Result
        {
            Unknown = 0,
            Allow = 1,
            Deny = 2,
            Waiting = 3
        }

        /// <summary>
        /// Calls callback with true when consent is given or not needed, otherwise with false;
        /// apart from the "Ma" shortcut, the call is made from a thread-pool thread, not the UI
        /// dispatcher.
        /// </summary>
        public void Check(Action<bool> callback)
        {
            TcpAndroidDevice tcpAndroidDevice = HostProxy.deviceManager.MasterDevice as TcpAndroidDevice;
            // A device connected with app type "Ma" skips the prompt and counts as consenting at
            // once.
            if (tcpAndroidDevice.ConnectedAppType == "Ma")
            {
                callback?.Invoke(true);
                return;
            }

            // One token is shared by the waiting view, both pollers and the coordinator;
            // cancelling it from any of them stops every poll at its next check.
            CancellationTokenSource ctsForMaskWindow = new CancellationTokenSource();
            CancellationToken ctForMaskWindow = ctsForMaskWindow.Token;

            ConfirmAppPermissionIsReady view = new ConfirmAppPermissionIsReady();
            view.DataContext = new ConfirmAppPermissionIsReadyViewModel()
            {
                CloseButtonVisibility = Visibility.Visible,
                CheckButtonVisibility = Visibility.Collapsed,
                ViewContent = new BackupObtainUserConsentView(),
                ManualColseNotifyEvent = delegate
                {
                    // A manual close cancels the polls, so a poller blocked in Receive gives up
                    // once that wait ends and the coordinator reports false.
                    ctsForMaskWindow.Cancel();
                }
            };

            HostProxy.HostMaskLayerWrapper.Show(view, CloseMaskOperation.ButtonClick, true);

            LogHelper.LogInstance.Debug("OUC: New.");

            // Because the token is passed to Task.Run, a task not yet started when the token is
            // cancelled ends as Canceled without running DoTask.
            var t1 = Task.Run<Result>(() =>
            {
                return DoTask("task1", tcpAndroidDevice, 0, ctForMaskWindow);
            }, ctForMaskWindow);

            // t2 sends its first request 5000 ms after t1, halfway into t1's default 10000 ms
            // receive wait, so two requests with different sequence numbers can be outstanding at
            // once.
            var t2 = Task.Run<Result>(() =>
            {
                return DoTask("task2", tcpAndroidDevice, 5000, ctForMaskWindow);
            }, ctForMaskWindow);

            Task.Run(() =>
            {
                Task<Result>[] tasks = { t1, t2 };
                var result = Result.Unknown;
                try
                {
                    // WaitAny returns the index of the first task to end in any state, so this is
                    // true once either poller finishes, and cancelling makes the other one stop.
                    if (Task.WaitAny(tasks) >= 0)
                    {
                        ctsForMaskWindow.Cancel();
                    }
                }
                catch (Exception ex)
                {
                    result = Result.Unknown;
                }

                // A task canceled before it started has no result and counts as unknown.
                Func<Task<Result>, Result> resultOf = t => t.Status == TaskStatus.RanToCompletion ? t.Result : Result.Unknown;
                // Results are read right after WaitAny without waiting for the other poller, so a
                // poller still running counts as Unknown; if both finished, Allow from either
                // wins, e.g. t1 Deny and t2 Allow gives Allow.
                if ((resultOf(tasks[0]) == Result.Allow) || (resultOf(tasks[1]) == Result.Allow))
                {
                    result = Result.Allow;
                }
                else if ((resultOf(tasks[0]) == Result.Deny) || (resultOf(tasks[1]) == Result.Deny))
                {
                    result = Result.Deny;
                }
                else
                {
                    result = Result.Unknown;
                }

                // The waiting view is closed on the UI dispatcher before the callback runs,
                // whatever the result.
                HostProxy.CurrentDispatcher?.Invoke(() =>
                {
                    HostProxy.HostMaskLayerWrapper.Close(view);
                });

                if (result == Result.Allow)
                {
                    callback(true);
                }
                else if (result == Result.Deny)
                {
                    // If the device is disconnected, no prompt is required.
                    if (tcpAndroidDevice != null &&
                        tcpAndroidDevice == HostProxy.deviceManager.MasterDevice &&
                        tcpAndroidDevice.SoftStatus == DeviceSoftStateEx.Connected)
                    {
                        HostProxy.CurrentDispatcher?.Invoke(() =>
                        {
                            // The texts come from application resources, with an empty string when
                            // a resource yields null.
                            string windowsTitle = Application.Current.FindResource("host0063")?.ToString() ?? string.Empty;
                            string okButtonDesc = Application.Current.FindResource("phoneManager0101")?.ToString() ?? string.Empty;
                            string title = Application.Current.FindResource("comm0001")?.ToString() ?? string.Empty;

                            OkWindowModel model = new OkWindowModel();
                            var win = model.CreateWindow(
                                windowsTitle,
                                okButtonDesc,
                                title,
                                null,
                                5);
                            HostProxy.HostMaskLayerWrapper.New(win, true, false, WindowStartupLocation.CenterOwner, CloseMaskOperation.ButtonClick)
                                .ProcessWithMask(() =>
                                {
                                    win.Show();
                                });
                        });
                    }
                }

                // A denial, a closed window or no answer is reported as no consent.
                if (result != Result.Allow)
                {
                    callback(false);
                }
            });
        }

        /// <summary>
        /// Polls until it gets Allow or Deny, the token is cancelled, the device goes offline or an
        /// exception escapes; every way out but the first returns Unknown. With the default
        /// pollingTimeout, one unanswered round takes about 11 s: up to 10000 ms waiting for the
        /// reply plus a 1000 ms pause.
        /// </summary>
        private Result DoTask(string taskTag, TcpAndroidDevice tcpAndroidDevice, int delayStart, CancellationToken ct, int pollingTimeout = 10000)
        {
            // A device that is missing or not in the Connected soft state is not polled at all.
            if (tcpAndroidDevice == null || tcpAndroidDevice.SoftStatus != DeviceSoftStateEx.Connected)
            {
                return Result.Unknown;
            }

            // The delay runs before the cancellation check, so a poller cancelled while sleeping
            // still waits out its full delayStart.
            Thread.Sleep(delayStart);

            if (ct.IsCancellationRequested)
            {
                return Result.Unknown;
            }

            try
            {
                var seqGen = HostProxy.Sequence;
                List<PropItem> responseContentItems = null;

                string reqAction = "obtainUserConsent";
                string respAction = MessageConstant.getResponseAction(reqAction);

                do
                {
                    // Each attempt uses a fresh sequence number and its own reader/writer,
                    // disposed at the end of the attempt.
                    var seq = seqGen.New();

                    using (var msgRW = tcpAndroidDevice.MessageManager.CreateMessageReaderAndWriter())
                    {
                        if (ct.IsCancellationRequested)
                        {
                            return Result.Unknown;
                        }

                        LogHelper.LogInstance.Debug($"OUC:[{taskTag}] send message, sequence:{seq}.");

                        // The request carries the single parameter "Backup"; a failed send is
                        // logged and retried after the pause.
                        if (msgRW.Send(reqAction, new List<string>() { "Backup" }, seq))
                        {
                            try
                            {
                                // Waiting ready-state, such as waiting user consent.
                                var isOk = msgRW.Receive(respAction, ref responseContentItems, pollingTimeout);

                                // An answer read after cancellation is dropped, and the loop then
                                // ends on its condition.
                                if (isOk && responseContentItems != null && responseContentItems.Count > 0 && !ct.IsCancellationRequested)
                                {
                                    // "1" is checked before "0", so a reply holding both counts as
                                    // Allow; a reply with neither value falls through and the
                                    // request is sent again.
                                    if (responseContentItems.Exists(m => "1".Equals(m.Value)))
                                    {
                                        LogHelper.LogInstance.Debug($"OUC:[{taskTag}] received: user allow, sequence:{seq}.");
                                        return Result.Allow;
                                    }
                                    else if (responseContentItems.Exists(m => "0".Equals(m.Value)))
                                    {
                                        LogHelper.LogInstance.Debug($"OUC:[{taskTag}] received: user deny, sequence:{seq}.");
                                        return Result.Deny;
                                    }
                                }
                                else
                                {
                                    LogHelper.LogInstance.Debug($"OUC:[{taskTag}] received: unknown, sequence:{seq}.");
                                }
                            }
                            catch (TimeoutException tex)
                            {
                                // A receive timeout is not fatal; the loop goes on to send a new
                                // request.
                                LogHelper.LogInstance.Debug($"OUC:[{taskTag}] send timeout, sequence:{seq}.");
                            }
                        }
                        else
                        {
                            LogHelper.LogInstance.Debug($"OUC:{taskTag} send failed, sequence:{seq}.");
                        }
                    }

                    // The pause follows every unanswered attempt; the loop continues only while
                    // the token is not cancelled and the device is still physically Online.
                    Thread.Sleep(1000);

                } while (!ct.IsCancellationRequested && tcpAndroidDevice != null && tcpAndroidDevice.PhysicalStatus == DevicePhysicalStateEx.Online);
            }
            catch (Exception ex)
            {
                // Any other exception ends polling for this task, which then returns Unknown.
                LogHelper.LogInstance.Error("Obtain user consent failed:" + ex.ToString());
            }

            return Result.Unknown;
        }
    }
}
