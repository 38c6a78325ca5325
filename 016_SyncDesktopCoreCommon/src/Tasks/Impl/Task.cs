/*
 * Runs one unit of work through Run, which wraps the subclass's DoWork with start, finish, cancel
 * and failure logging and stores the outcome in Status. Cancellation uses an internal token
 * source. When an external token is given, that source is linked with it into a merged source.
 * Cancel signals only the internal source, while subclasses watch the merged token through
 * CancellationToken or IsCancellationRequested. Run rejects a second call while the task is
 * Running, but a task that has ended may be run again.
 */
namespace Sync.Desktop.Core.Common.Tasks.Impl {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Threading;
    
    using NLog;

    using Sync.Common.Contracts;
    using Sync.Common.Utils;
    using Sync.Common.Utils.Extensions;

    public abstract class Task : ITask, ICancelable {
        private readonly CancellationTokenSource internalCancellationTokenSource;
        /// <summary>
        /// Holds the same instance as the internal source when there is no external token.
        /// Otherwise it is a linked source that becomes canceled when either the internal or the
        /// external token is canceled.
        /// </summary>
        private readonly CancellationTokenSource mergedCancellationTokenSource;
        /// <summary>
        /// Volatile so that other threads reading Status see the latest outcome without taking
        /// lockObject.
        /// </summary>
        private volatile TaskStatus status;
        /// <summary>
        /// Guards only the check-and-set to Running in Run. The later transitions to Finished,
        /// Canceled or Failed are plain volatile writes.
        /// </summary>
        private readonly object lockObject = new object ();

        #region Constructors
        protected Task (ILogger logger) {
            Guard.NotNull (logger, "logger");

            Logger = logger;
            internalCancellationTokenSource = new CancellationTokenSource ();
            // With no external token, Cancel affects CancellationToken directly because both
            // fields point to one source.
            mergedCancellationTokenSource = internalCancellationTokenSource;
        }

        protected Task (ILogger logger, CancellationToken externalCancellationToken)
            : this (logger) {
            // The chained constructor has already created the internal source. Only the merged
            // source is replaced here, so Cancel still reaches the task through the link.
            mergedCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource (internalCancellationTokenSource.Token, externalCancellationToken);
        }
        #endregion

        #region Public Properties
        public virtual string DisplayName {
            get { return GetType ().Name; }
        }

        public TaskStatus Status {
            get { return status; }
        }

        /// <summary>
        /// When true, Run rethrows a failure after logging it and setting Failed. Canceled outcomes
        /// are never rethrown.
        /// </summary>
        public bool ThrowOnError {
            get;
            set;
        }
        #endregion

        #region Protected Properties
        protected CancellationToken CancellationToken {
            get { return mergedCancellationTokenSource.Token; }
        }

        protected bool IsCancellationRequested {
            get { return mergedCancellationTokenSource.IsCancellationRequested; }
        }

        protected ILogger Logger {
            get;
            private set;
        }

        /// <summary>
        /// Subclasses raise this to make start, finish and cancel messages visible. Failures use
        /// GetExceptionLogLevel instead.
        /// </summary>
        protected virtual LogLevel StartFinishLogLevel {
            get { return LogLevel.Trace; }
        }
        #endregion

        #region Public Methods
        protected abstract void DoWork ();

        /// <summary>
        /// Only signals the token. A DoWork that is already running keeps going unless it checks
        /// CancellationToken.
        /// </summary>
        public void Cancel () {
            internalCancellationTokenSource.Cancel ();
        }

        public void Run () {
            // Do nothing if already canceled.
            if (IsCancellationRequested) {
                // Status is left as it was, so a task canceled before its first run never reaches
                // Running or Canceled.
                return;
            }
            
            lock (lockObject) {
                // Checking and setting under one lock keeps two concurrent Run calls from both
                // starting DoWork. The second call throws instead.
                if (status == TaskStatus.Running) {
                    throw new InvalidOperationException ("Task is already running.");
                }
                
                status = TaskStatus.Running;
            }
            
            try {
                LogTaskStarted ();

                DoWork ();

                LogTaskFinished ();

                status = TaskStatus.Finished;
            } catch (System.Threading.Tasks.TaskCanceledException exception) {
                LogTaskCanceled (exception);

                status = TaskStatus.Canceled;
            }
            catch (OperationCanceledException exception) {
                LogTaskCanceled (exception);

                status = TaskStatus.Canceled;
            } catch (Exception exception) {
                LogTaskFailed (exception);

                status = TaskStatus.Failed;

                if (ThrowOnError) {
                    throw;
                }
            }
        }

        public override string ToString () {
            return DisplayName;
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Exceptions in the security category are logged as warnings and all others as errors.
        /// </summary>
        protected virtual LogLevel GetExceptionLogLevel (Exception e) {
            return e.GetCategory () == ExceptionCategory.Security ? LogLevel.Warn : LogLevel.Error;
        }

        /// <summary>
        /// Appends " Name: 'value'." for each property. For example, properties Path=a and Id=7
        /// give " Path: 'a'. Id: '7'.", and with no properties the result is empty.
        /// </summary>
        protected string GetLogMessageDetails () {
            var logMessageDetails = new StringBuilder ();
            foreach (var namedValue in GetLogMessageProperties ()) {
                logMessageDetails.Append (" ").Append (namedValue.Name).Append (": '").Append (namedValue.Value.ToString ().Replace ("'", "'"))
                                 .Append ("'.");
            }
            return logMessageDetails.ToString ();
        }

        protected virtual IEnumerable<NameValue> GetLogMessageProperties () {
            return Enumerable.Empty<NameValue> ();
        }

        protected virtual void LogTaskStarted () {
            // The IsEnabled check skips building the details string when the level is switched
            // off.
            if (Logger.IsEnabled (StartFinishLogLevel)) {
                Logger.Log (StartFinishLogLevel, "Task started. {0}", GetLogMessageDetails ());
            }
        }

        protected virtual void LogTaskFinished () {
            if (Logger.IsEnabled (StartFinishLogLevel)) {
                Logger.Log (StartFinishLogLevel, "Task finished. {0}", GetLogMessageDetails ());
            }
        }

        protected virtual void LogTaskCanceled (Exception ex) {
            if (Logger.IsEnabled (StartFinishLogLevel)) {
                Logger.Log (StartFinishLogLevel, "Task canceled. {0} Message: {1}", GetLogMessageDetails (), ex.Message);
            }
        }

        protected virtual void LogTaskFailed (Exception exception) {
            // Unlike the other log methods, this one logs without an IsEnabled check and includes
            // the exception itself.
            Logger.LogException (GetExceptionLogLevel (exception), exception, "Task failed. {0}", GetLogMessageDetails ());
        }
        #endregion
    }
}
