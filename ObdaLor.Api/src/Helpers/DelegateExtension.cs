using System;
using System.Threading;
using System.Threading.Tasks;
using ObdaLor.Api.CallBacks;
using ObdaLor.Api.Helpers;
using ObdaLor.Api.Models;
using ObdaLor.Protocol.Utility;

namespace ObdaLor.Api.Helpers
{

    /// <summary>
    ///     اکستنشن متدهای ویژه دلگیتها
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    public static class DelegateExtension
    {
        /// <summary>
        ///     متد اجرایی که به صورت پیش فرض بر روی ترد های مختلف اجرایی می شود
        /// </summary>
        /// <param name="taskFactory">کارخانه ایجاد تسک</param>
        /// <param name="action">متد هدف</param>
        /// <returns>تسک مربوطه</returns>
        public static Task StartNewOnDifferentThread(this TaskFactory taskFactory, Action action)
        {
            // Task.Run returns at once, so the caller is never blocked. The returned task finishes
            // once the action has been scheduled, not once it has run.
            return Task.Run(() =>
            {
                // A null action results in a task that completes without doing anything.
                if (action == null)
                    return;
                try
                {
                    // StartNew queues the action as a separate task. The catch below sees only
                    // exceptions thrown while scheduling. Exceptions thrown by the action itself
                    // stay inside that inner task and are not logged here.
                    taskFactory.StartNew(action, CancellationToken.None);
                }
                catch (Exception ex)
                {
                    // Only the message is traced, so the stack trace is lost.
                    Trace.WriteLine(TraceLevel.Error, ex.Message);
                }
            });
        }

        #region TiaraServerManager.cs

        /// <summary>
        ///     اجرای ایونت به صورت موازی
        /// </summary>
        /// <param name="evnt"></param>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public static void AsyncSafeInvoke(this TiaraServerManager.SetActionEventHandler evnt, object sender,
            SetActionEventArgs args)
        {
            // Taking a local copy makes the subscriber set fixed at the time of the call. Handlers
            // added or removed afterward do not affect this dispatch.
            var localCopy = evnt;

            //در صورت نال بودن متد خاتمه می یابد
            if (localCopy == null)
                return;
            // The list is built before the background work starts, so later subscription changes
            // cannot alter what is iterated.
            Delegate[] handlerList = null;
            try
            {
                // Any exception here is logged, and handlerList then stays null so the method
                // returns without dispatching.
                handlerList = localCopy.GetInvocationList();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(TraceLevel.Error, ex.Message);
            }

            //در صورت نال بودن متد خاتمه می یابد
            if (handlerList == null)
                return;

            // All handlers run one after another on a single background thread, in subscription
            // order. They do not run in parallel with each other. The caller returns before any
            // handler runs.
            Task.Factory.StartNewOnDifferentThread(() =>
            {
                foreach (TiaraServerManager.SetActionEventHandler handler in handlerList)
                    try
                    {
                        // Every handler receives the same args instance, so a change made by one
                        // handler is visible to the handlers after it.
                        handler?.Invoke(sender, args);
                    }
                    catch (Exception ex1)
                    {
                        // A throwing handler is logged and the loop goes on, so one faulty
                        // subscriber cannot stop the others from being notified.
                        Trace.WriteLine(TraceLevel.Error, ex1.Message);
                    }
            });
        }

        /// <summary>
        ///     اجرای ایونت به صورت موازی
        /// </summary>
        /// <param name="evnt"></param>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public static void AsyncSafeInvoke(this TiaraServerManager.DeviceInfoEventHandler evnt, object sender,
            DeviceInfoEventArgs args)
        {
            // Same pattern as the set action overload: the subscriber list is taken before the
            // background dispatch starts.
            var localCopy = evnt;

            //در صورت نال بودن متد خاتمه می یابد
            if (localCopy == null)
                return;
            Delegate[] handlerList = null;
            try
            {
                handlerList = localCopy.GetInvocationList();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(TraceLevel.Error, ex.Message);
            }

            //در صورت نال بودن متد خاتمه می یابد
            if (handlerList == null)
                return;

            // Device info handlers run sequentially on one background thread. The caller does not
            // wait for them.
            Task.Factory.StartNewOnDifferentThread(() =>
            {
                foreach (TiaraServerManager.DeviceInfoEventHandler handler in handlerList)
                    try
                    {
                        handler?.Invoke(sender, args);
                    }
                    catch (Exception ex1)
                    {
                        // Failures are logged by message only, and the remaining handlers still
                        // run.
                        Trace.WriteLine(TraceLevel.Error, ex1.Message);
                    }
            });
        }

        /// <summary>
        ///     اجرای ایونت به صورت موازی
        /// </summary>
        /// <param name="evnt"></param>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public static void AsyncSafeInvoke(this TiaraServerManager.LiveTrafficLogEventHandler evnt, object sender,
            LiveTrafficEventArgs args)
        {
            // Live traffic events may arrive often. Each call queues its own background dispatch,
            // so two events can be handled at the same time on different threads.
            var localCopy = evnt;

            //در صورت نال بودن متد خاتمه می یابد
            if (localCopy == null)
                return;
            Delegate[] handlerList = null;
            try
            {
                handlerList = localCopy.GetInvocationList();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(TraceLevel.Error, ex.Message);
            }

            //در صورت نال بودن متد خاتمه می یابد
            if (handlerList == null)
                return;

            Task.Factory.StartNewOnDifferentThread(() =>
            {
                // Within a single event, handlers still run in subscription order.
                foreach (TiaraServerManager.LiveTrafficLogEventHandler handler in handlerList)
                    try
                    {
                        handler?.Invoke(sender, args);
                    }
                    catch (Exception ex1)
                    {
                        Trace.WriteLine(TraceLevel.Error, ex1.Message);
                    }
            });
        }

        /// <summary>
        ///     اجرای ایونت به صورت موازی
        /// </summary>
        /// <param name="evnt"></param>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public static void AsyncSafeInvoke(this TiaraServerManager.UserListEventHandler evnt, object sender,
            UserListEventArgs args)
        {
            // The snapshot ensures the user list handlers that are invoked are the ones subscribed
            // when this call was made.
            var localCopy = evnt;

            //در صورت نال بودن متد خاتمه می یابد
            if (localCopy == null)
                return;
            Delegate[] handlerList = null;
            try
            {
                handlerList = localCopy.GetInvocationList();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(TraceLevel.Error, ex.Message);
            }

            //در صورت نال بودن متد خاتمه می یابد
            if (handlerList == null)
                return;

            // The dispatch runs in the background. Handlers must not assume they run on the
            // caller's thread.
            Task.Factory.StartNewOnDifferentThread(() =>
            {
                foreach (TiaraServerManager.UserListEventHandler handler in handlerList)
                    try
                    {
                        handler?.Invoke(sender, args);
                    }
                    catch (Exception ex1)
                    {
                        Trace.WriteLine(TraceLevel.Error, ex1.Message);
                    }
            });
        }

        /// <summary>
        ///     اجرای ایونت به صورت موازی
        /// </summary>
        /// <param name="evnt"></param>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public static void AsyncSafeInvoke(this TiaraServerManager.UserInfoEventHandler evnt, object sender,
            UserInfoEventArgs args)
        {
            // Same snapshot, null-check and dispatch rules as the other overloads.
            var localCopy = evnt;

            //در صورت نال بودن متد خاتمه می یابد
            if (localCopy == null)
                return;
            Delegate[] handlerList = null;
            try
            {
                handlerList = localCopy.GetInvocationList();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(TraceLevel.Error, ex.Message);
            }

            //در صورت نال بودن متد خاتمه می یابد
            if (handlerList == null)
                return;

            Task.Factory.StartNewOnDifferentThread(() =>
            {
                foreach (TiaraServerManager.UserInfoEventHandler handler in handlerList)
                    try
                    {
                        // The args may hold a full user record with its credential arrays, shared
                        // by every handler that reads it.
                        handler?.Invoke(sender, args);
                    }
                    catch (Exception ex1)
                    {
                        Trace.WriteLine(TraceLevel.Error, ex1.Message);
                    }
            });
        }

        /// <summary>
        ///     اجرای ایونت به صورت موازی
        /// </summary>
        /// <param name="evnt"></param>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public static void AsyncSafeInvoke(this TiaraServerManager.UserActionEventHandler evnt, object sender,
            UserActionEventArgs args)
        {
            // The user action event is dispatched with the same ordering and failure isolation.
            var localCopy = evnt;

            //در صورت نال بودن متد خاتمه می یابد
            if (localCopy == null)
                return;
            Delegate[] handlerList = null;
            try
            {
                handlerList = localCopy.GetInvocationList();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(TraceLevel.Error, ex.Message);
            }

            //در صورت نال بودن متد خاتمه می یابد
            if (handlerList == null)
                return;

            // Because the dispatch is queued, the event can be delivered after the caller has
            // moved on.
            Task.Factory.StartNewOnDifferentThread(() =>
            {
                foreach (TiaraServerManager.UserActionEventHandler handler in handlerList)
                    try
                    {
                        handler?.Invoke(sender, args);
                    }
                    catch (Exception ex1)
                    {
                        Trace.WriteLine(TraceLevel.Error, ex1.Message);
                    }
            });
        }

        /// <summary>
        ///     اجرای ایونت به صورت موازی
        /// </summary>
        /// <param name="evnt"></param>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public static void AsyncSafeInvoke(this TiaraServerManager.LogRequestEventHandler evnt, object sender,
            LogRequestEventArgs args)
        {
            // The log request event uses the same snapshot and background dispatch.
            var localCopy = evnt;

            //در صورت نال بودن متد خاتمه می یابد
            if (localCopy == null)
                return;
            Delegate[] handlerList = null;
            try
            {
                handlerList = localCopy.GetInvocationList();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(TraceLevel.Error, ex.Message);
            }

            //در صورت نال بودن متد خاتمه می یابد
            if (handlerList == null)
                return;

            // Handlers for one log request run sequentially, so a slow handler delays the ones
            // after it.
            Task.Factory.StartNewOnDifferentThread(() =>
            {
                foreach (TiaraServerManager.LogRequestEventHandler handler in handlerList)
                    try
                    {
                        handler?.Invoke(sender, args);
                    }
                    catch (Exception ex1)
                    {
                        Trace.WriteLine(TraceLevel.Error, ex1.Message);
                    }
            });
        }

        /// <summary>
        ///     اجرای ایونت به صورت موازی
        /// </summary>
        /// <param name="evnt"></param>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public static void AsyncSafeInvoke(this TiaraServerManager.VersionInfoEventHandler evnt, object sender,
            VersionInfoEventArgs args)
        {
            // The version info event follows the same dispatch rules.
            var localCopy = evnt;

            //در صورت نال بودن متد خاتمه می یابد
            if (localCopy == null)
                return;
            Delegate[] handlerList = null;
            try
            {
                handlerList = localCopy.GetInvocationList();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(TraceLevel.Error, ex.Message);
            }

            //در صورت نال بودن متد خاتمه می یابد
            if (handlerList == null)
                return;

            // The version details in the args are shared by all handlers of this event.
            Task.Factory.StartNewOnDifferentThread(() =>
            {
                foreach (TiaraServerManager.VersionInfoEventHandler handler in handlerList)
                    try
                    {
                        handler?.Invoke(sender, args);
                    }
                    catch (Exception ex1)
                    {
                        Trace.WriteLine(TraceLevel.Error, ex1.Message);
                    }
            });
        }

        /// <summary>
        ///     اجرای ایونت به صورت موازی
        /// </summary>
        /// <param name="evnt"></param>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public static void AsyncSafeInvoke(this TiaraServerManager.ProgressInfoEventHandler evnt, object sender,
            ProgressInfoEventArgs args)
        {
            // Progress events can fire many times. Each call starts its own background dispatch,
            // so handlers may see updates out of order.
            var localCopy = evnt;

            //در صورت نال بودن متد خاتمه می یابد
            if (localCopy == null)
                return;
            Delegate[] handlerList = null;
            try
            {
                handlerList = localCopy.GetInvocationList();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(TraceLevel.Error, ex.Message);
            }

            //در صورت نال بودن متد خاتمه می یابد
            if (handlerList == null)
                return;

            // Handlers of a single progress update still run in subscription order.
            Task.Factory.StartNewOnDifferentThread(() =>
            {
                foreach (TiaraServerManager.ProgressInfoEventHandler handler in handlerList)
                    try
                    {
                        handler?.Invoke(sender, args);
                    }
                    catch (Exception ex1)
                    {
                        Trace.WriteLine(TraceLevel.Error, ex1.Message);
                    }
            });
        }

        /// <summary>
        ///     اجرای ایونت به صورت موازی
        /// </summary>
        /// <param name="evnt"></param>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public static void AsyncSafeInvoke(this TiaraServerManager.DeviceLogEventHandler evnt, object sender,
            DeviceLogEventArgs args)
        {
            // The device log event is dispatched the same way as the other events.
            var localCopy = evnt;

            //در صورت نال بودن متد خاتمه می یابد
            if (localCopy == null)
                return;
            Delegate[] handlerList = null;
            try
            {
                handlerList = localCopy.GetInvocationList();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(TraceLevel.Error, ex.Message);
            }

            //در صورت نال بودن متد خاتمه می یابد
            if (handlerList == null)
                return;

            // A failing handler for a device log is logged and does not stop the rest.
            Task.Factory.StartNewOnDifferentThread(() =>
            {
                foreach (TiaraServerManager.DeviceLogEventHandler handler in handlerList)
                    try
                    {
                        handler?.Invoke(sender, args);
                    }
                    catch (Exception ex1)
                    {
                        Trace.WriteLine(TraceLevel.Error, ex1.Message);
                    }
            });
        }

        /// <summary>
        ///     اجرای ایونت به صورت موازی
        /// </summary>
        /// <param name="evnt"></param>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public static void AsyncSafeInvoke(this TiaraServerManager.DeviceSerialEventHandler evnt, object sender,
            DeviceSerialEventArgs args)
        {
            // The device serial event follows the same snapshot and dispatch rules.
            var localCopy = evnt;

            //در صورت نال بودن متد خاتمه می یابد
            if (localCopy == null)
                return;
            Delegate[] handlerList = null;
            try
            {
                handlerList = localCopy.GetInvocationList();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(TraceLevel.Error, ex.Message);
            }

            //در صورت نال بودن متد خاتمه می یابد
            if (handlerList == null)
                return;

            Task.Factory.StartNewOnDifferentThread(() =>
            {
                foreach (TiaraServerManager.DeviceSerialEventHandler handler in handlerList)
                    try
                    {
                        handler?.Invoke(sender, args);
                    }
                    catch (Exception ex1)
                    {
                        Trace.WriteLine(TraceLevel.Error, ex1.Message);
                    }
            });
        }

        /// <summary>
        ///     اجرای ایونت به صورت موازی
        /// </summary>
        /// <param name="evnt"></param>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public static void AsyncSafeInvoke(this TiaraServerManager.DeviceDateTimeInfoEventHandler evnt, object sender,
            DeviceDateTimeInfoEventArgs args)
        {
            // The date and time info event follows the same snapshot and dispatch rules.
            var localCopy = evnt;

            //در صورت نال بودن متد خاتمه می یابد
            if (localCopy == null)
                return;
            Delegate[] handlerList = null;
            try
            {
                handlerList = localCopy.GetInvocationList();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(TraceLevel.Error, ex.Message);
            }

            //در صورت نال بودن متد خاتمه می یابد
            if (handlerList == null)
                return;

            // Handlers run after the caller has returned, so the reported time may be slightly old
            // by the time a handler reads it.
            Task.Factory.StartNewOnDifferentThread(() =>
            {
                foreach (TiaraServerManager.DeviceDateTimeInfoEventHandler handler in handlerList)
                    try
                    {
                        handler?.Invoke(sender, args);
                    }
                    catch (Exception ex1)
                    {
                        Trace.WriteLine(TraceLevel.Error, ex1.Message);
                    }
            });
        }

        /// <summary>
        ///     اجرای ایونت به صورت موازی
        /// </summary>
        /// <param name="evnt"></param>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public static void AsyncSafeInvoke(this TiaraServerManager.DeviceStorageInfoEventHandler evnt, object sender,
            DeviceStorageInfoEventArgs args)
        {
            // The storage info event follows the same snapshot and dispatch rules.
            var localCopy = evnt;

            //در صورت نال بودن متد خاتمه می یابد
            if (localCopy == null)
                return;
            Delegate[] handlerList = null;
            try
            {
                handlerList = localCopy.GetInvocationList();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(TraceLevel.Error, ex.Message);
            }

            //در صورت نال بودن متد خاتمه می یابد
            if (handlerList == null)
                return;

            Task.Factory.StartNewOnDifferentThread(() =>
            {
                foreach (TiaraServerManager.DeviceStorageInfoEventHandler handler in handlerList)
                    try
                    {
                        handler?.Invoke(sender, args);
                    }
                    catch (Exception ex1)
                    {
                        Trace.WriteLine(TraceLevel.Error, ex1.Message);
                    }
            });
        }

        /// <summary>
        ///     اجرای ایونت به صورت موازی
        /// </summary>
        /// <param name="evnt"></param>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public static void AsyncSafeInvoke(this TiaraServerManager.MassUserInfoEventHandler evnt, object sender,
            MassUserInfoEventArgs args)
        {
            // The bulk user info event is dispatched in the background. A large payload does not
            // block the caller.
            var localCopy = evnt;

            //در صورت نال بودن متد خاتمه می یابد
            if (localCopy == null)
                return;
            Delegate[] handlerList = null;
            try
            {
                handlerList = localCopy.GetInvocationList();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(TraceLevel.Error, ex.Message);
            }

            //در صورت نال بودن متد خاتمه می یابد
            if (handlerList == null)
                return;

            Task.Factory.StartNewOnDifferentThread(() =>
            {
                foreach (TiaraServerManager.MassUserInfoEventHandler handler in handlerList)
                    try
                    {
                        handler?.Invoke(sender, args);
                    }
                    catch (Exception ex1)
                    {
                        Trace.WriteLine(TraceLevel.Error, ex1.Message);
                    }
            });
        }

        /// <summary>
        /// The bulk summary event has the same snapshot, null-handling and per-handler failure
        /// isolation as the other overloads.
        /// </summary>
        public static void AsyncSafeInvoke(this TiaraServerManager.MassUserInfoSummaryEventHandler evnt, object sender,
            MassUserInfoSummaryEventArgs args)
        {
            var localCopy = evnt;

            //در صورت نال بودن متد خاتمه می یابد
            if (localCopy == null)
                return;
            Delegate[] handlerList = null;
            try
            {
                handlerList = localCopy.GetInvocationList();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(TraceLevel.Error, ex.Message);
            }

            //در صورت نال بودن متد خاتمه می یابد
            if (handlerList == null)
                return;

            Task.Factory.StartNewOnDifferentThread(() =>
            {
                // Handlers share one args object that holds the summary records.
                foreach (TiaraServerManager.MassUserInfoSummaryEventHandler handler in handlerList)
                    try
                    {
                        handler?.Invoke(sender, args);
                    }
                    catch (Exception ex1)
                    {
                        Trace.WriteLine(TraceLevel.Error, ex1.Message);
                    }
            });
        }

        /// <summary>
        ///     اجرای ایونت به صورت موازی
        /// </summary>
        /// <param name="evnt"></param>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public static void AsyncSafeInvoke(this TiaraServerManager.MassUserActionEventHandler evnt, object sender,
            MassUserActionEventArgs args)
        {
            // The bulk user action event follows the same dispatch rules.
            var localCopy = evnt;

            //در صورت نال بودن متد خاتمه می یابد
            if (localCopy == null)
                return;
            Delegate[] handlerList = null;
            try
            {
                handlerList = localCopy.GetInvocationList();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(TraceLevel.Error, ex.Message);
            }

            //در صورت نال بودن متد خاتمه می یابد
            if (handlerList == null)
                return;

            Task.Factory.StartNewOnDifferentThread(() =>
            {
                foreach (TiaraServerManager.MassUserActionEventHandler handler in handlerList)
                    try
                    {
                        handler?.Invoke(sender, args);
                    }
                    catch (Exception ex1)
                    {
                        Trace.WriteLine(TraceLevel.Error, ex1.Message);
                    }
            });
        }

        /// <summary>
        ///     اجرای ایونت به صورت موازی
        /// </summary>
        /// <param name="evnt"></param>
        /// <param name="sender"></param>
        public static void AsyncSafeInvoke(this TiaraServerManager.DeviceConnectionOpenedEventHandler evnt,
            DeviceInfoModel sender)
        {
            // This overload has no args. The device info model itself is passed as the sender.
            var localCopy = evnt;

            //در صورت نال بودن متد خاتمه می یابد
            if (localCopy == null)
                return;
            Delegate[] handlerList = null;
            try
            {
                handlerList = localCopy.GetInvocationList();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(TraceLevel.Error, ex.Message);
            }

            //در صورت نال بودن متد خاتمه می یابد
            if (handlerList == null)
                return;

            Task.Factory.StartNewOnDifferentThread(() =>
            {
                foreach (TiaraServerManager.DeviceConnectionOpenedEventHandler handler in handlerList)
                    try
                    {
                        // Each handler receives only the sender model.
                        handler?.Invoke(sender);
                    }
                    catch (Exception ex1)
                    {
                        Trace.WriteLine(TraceLevel.Error, ex1.Message);
                    }
            });
        }

        /// <summary>
        ///     اجرای ایونت به صورت موازی
        /// </summary>
        /// <param name="evnt"></param>
        /// <param name="sender"></param>
        public static void AsyncSafeInvoke(this TiaraServerManager.DeviceConnectionClosedEventHandler evnt, object sender)
        {
            // The connection closed event passes only the sender, and it is dispatched in the
            // background like the others.
            var localCopy = evnt;

            //در صورت نال بودن متد خاتمه می یابد
            if (localCopy == null)
                return;
            Delegate[] handlerList = null;
            try
            {
                handlerList = localCopy.GetInvocationList();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(TraceLevel.Error, ex.Message);
            }

            //در صورت نال بودن متد خاتمه می یابد
            if (handlerList == null)
                return;

            // Closed handlers may run after a newer connection has already opened, because each
            // event is dispatched independently.
            Task.Factory.StartNewOnDifferentThread(() =>
            {
                foreach (TiaraServerManager.DeviceConnectionClosedEventHandler handler in handlerList)
                    try
                    {
                        handler?.Invoke(sender);
                    }
                    catch (Exception ex1)
                    {
                        Trace.WriteLine(TraceLevel.Error, ex1.Message);
                    }
            });
        }

        /// <summary>
        ///     اجرای ایونت به صورت موازی
        /// </summary>
        /// <param name="evnt"></param>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public static void AsyncSafeInvoke(this TiaraServerManager.RemoteAuthRequestEventHandler evnt, object sender,
            RemoteAuthRequestEventArgs args)
        {
            // The remote auth request event is dispatched in the background. The caller does not
            // wait for any handler's result.
            var localCopy = evnt;

            //در صورت نال بودن متد خاتمه می یابد
            if (localCopy == null)
                return;
            Delegate[] handlerList = null;
            try
            {
                handlerList = localCopy.GetInvocationList();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(TraceLevel.Error, ex.Message);
            }

            //در صورت نال بودن متد خاتمه می یابد
            if (handlerList == null)
                return;

            Task.Factory.StartNewOnDifferentThread(() =>
            {
                foreach (TiaraServerManager.RemoteAuthRequestEventHandler handler in handlerList)
                    try
                    {
                        // All handlers are invoked, even after one of them has already handled the
                        // request.
                        handler?.Invoke(sender, args);
                    }
                    catch (Exception ex1)
                    {
                        Trace.WriteLine(TraceLevel.Error, ex1.Message);
                    }
            });
        }

        /// <summary>
        ///     اجرای ایونت به صورت موازی
        /// </summary>
        /// <param name="evnt"></param>
        /// <param name="sender"></param>
        public static void AsyncSafeInvoke(this TiaraServerManager.RemoteAuthAdminExistEventHandler evnt, object sender)
        {
            // The admin-exist event carries no args, only the sender.
            var localCopy = evnt;

            //در صورت نال بودن متد خاتمه می یابد
            if (localCopy == null)
                return;
            Delegate[] handlerList = null;
            try
            {
                handlerList = localCopy.GetInvocationList();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(TraceLevel.Error, ex.Message);
            }

            //در صورت نال بودن متد خاتمه می یابد
            if (handlerList == null)
                return;

            Task.Factory.StartNewOnDifferentThread(() =>
            {
                foreach (TiaraServerManager.RemoteAuthAdminExistEventHandler handler in handlerList)
                    try
                    {
                        handler?.Invoke(sender);
                    }
                    catch (Exception ex1)
                    {
                        Trace.WriteLine(TraceLevel.Error, ex1.Message);
                    }
            });
        }

        /// <summary>
        ///     اجرای ایونت به صورت موازی
        /// </summary>
        /// <param name="evnt"></param>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public static void AsyncSafeInvoke(this TiaraServerManager.RemoteHardwareFingerprintEventHandler evnt,
            object sender, RemoteHardwareFingerprintEventArgs args)
        {
            // The remote fingerprint event follows the same snapshot and dispatch rules.
            var localCopy = evnt;

            //در صورت نال بودن متد خاتمه می یابد
            if (localCopy == null)
                return;
            Delegate[] handlerList = null;
            try
            {
                handlerList = localCopy.GetInvocationList();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(TraceLevel.Error, ex.Message);
            }

            //در صورت نال بودن متد خاتمه می یابد
            if (handlerList == null)
                return;

            Task.Factory.StartNewOnDifferentThread(() =>
            {
                foreach (TiaraServerManager.RemoteHardwareFingerprintEventHandler handler in handlerList)
                    try
                    {
                        handler?.Invoke(sender, args);
                    }
                    catch (Exception ex1)
                    {
                        Trace.WriteLine(TraceLevel.Error, ex1.Message);
                    }
            });
        }


        /// <summary>
        ///     اجرای ایونت به صورت موازی
        /// </summary>
        /// <param name="evnt"></param>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public static void AsyncSafeInvoke(this TiaraServerManager.RemoteHardwareCardEventHandler evnt, object sender,
            RemoteHardwareCardEventArgs args)
        {
            // The remote card event follows the same snapshot and dispatch rules.
            var localCopy = evnt;

            //در صورت نال بودن متد خاتمه می یابد
            if (localCopy == null)
                return;
            Delegate[] handlerList = null;
            try
            {
                handlerList = localCopy.GetInvocationList();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(TraceLevel.Error, ex.Message);
            }

            //در صورت نال بودن متد خاتمه می یابد
            if (handlerList == null)
                return;

            Task.Factory.StartNewOnDifferentThread(() =>
            {
                foreach (TiaraServerManager.RemoteHardwareCardEventHandler handler in handlerList)
                    try
                    {
                        handler?.Invoke(sender, args);
                    }
                    catch (Exception ex1)
                    {
                        Trace.WriteLine(TraceLevel.Error, ex1.Message);
                    }
            });
        }

        /// <summary>
        ///     اجرای ایونت به صورت موازی
        /// </summary>
        /// <param name="evnt"></param>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public static void AsyncSafeInvoke(this TiaraServerManager.TiaraSettingsEventHandler evnt, object sender,
            TiaraSettingsEventArgs args)
        {
            // The settings event follows the same snapshot and dispatch rules.
            var localCopy = evnt;

            //در صورت نال بودن متد خاتمه می یابد
            if (localCopy == null)
                return;
            Delegate[] handlerList = null;
            try
            {
                handlerList = localCopy.GetInvocationList();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(TraceLevel.Error, ex.Message);
            }

            //در صورت نال بودن متد خاتمه می یابد
            if (handlerList == null)
                return;

            // Settings handlers run sequentially, in the background, and each is isolated from the
            // others' failures.
            Task.Factory.StartNewOnDifferentThread(() =>
            {
                foreach (TiaraServerManager.TiaraSettingsEventHandler handler in handlerList)
                    try
                    {
                        handler?.Invoke(sender, args);
                    }
                    catch (Exception ex1)
                    {
                        Trace.WriteLine(TraceLevel.Error, ex1.Message);
                    }
            });
        }

        #endregion
    }
}
