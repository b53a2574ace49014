using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Security.Principal;

namespace FendaVia.Em2s.Diagnostics {
    /// <summary>
    /// Represents a logging entry message.
    /// </summary>
    [DataContract(Name = "LogEntry", Namespace = "http://schemas.example/em2s/1.0.0")]
    public sealed class LogEntry {

        /// <summary>
        /// The data member names are fixed so that renaming a private field does not change the
        /// serialized contract. Serialization writes to the readonly fields directly and skips the
        /// constructor checks.
        /// </summary>
        [DataMember(Name = "DateTime")]
        private readonly DateTime dateTime;
        [DataMember(Name = "Source")]
        private readonly string source;
        [DataMember(Name = "Application")]
        private readonly string application;
        [DataMember(Name = "Type")]
        private readonly TraceEventType type;
        [DataMember(Name = "Message")]
        private readonly string message;
        [DataMember(Name = "User")]
        private readonly string user;

        #region Internal Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LogEntry"/> class with the specified date time,
        /// application, source, type, message, and user.
        /// </summary>
        /// <param name="dateTime">The date and time that the entry was created.</param>
        /// <param name="application">The name of the application that the entry is associated with.</param>
        /// <param name="source">The source that the entry originated from.</param>
        /// <param name="type">The type of message the entry represents.</param>
        /// <param name="message">The message that the entry represents.</param>
        /// <param name="user">The user that performed the action that resulted in the log entry.</param>
        internal LogEntry(
            DateTime dateTime,
            string application,
            string source,
            TraceEventType type,
            string message,
            string user) {

            // Entries must carry UTC times, so a value from DateTime.Now is rejected here and not
            // stored as it is.
            ValidationHelper.IsUtcDateTime(dateTime, nameof(dateTime));
            ValidationHelper.IsNotNullOrWhiteSpace(application, nameof(application));
            ValidationHelper.IsNotNullOrWhiteSpace(source, nameof(source));
            // Rejects casts of numbers that are not defined members of TraceEventType.
            ValidationHelper.IsDefined(type, nameof(type));
            ValidationHelper.IsNotNullOrWhiteSpace(message, nameof(message));
            // The user may be empty but not null. The trace listener passes an empty string when
            // there is no principal name.
            ValidationHelper.IsNotNull(user, nameof(user));

            this.dateTime = dateTime;
            this.application = application;
            this.source = source;
            this.type = type;
            this.message = message;
            this.user = user;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the date and time that represents when this water quality log entry was created.
        /// </summary>
        /// <value>The date and time that represents when this water quality log entry was created.</value>
        public DateTime DateTime {
            get {
                return dateTime;
            }
        }

        /// <summary>
        /// Gets the name of the application that this water quality log entry is associated with.
        /// </summary>
        /// <value>The name of the application that this water quality log entry is associated with.</value>
        public string Application {
            get {
                return application;
            }
        }

        /// <summary>
        /// Gets the source that this water quality log entry originated from.
        /// </summary>
        /// <value>The source that this water quality log entry originated from.</value>
        public string Source {
            get {
                return source;
            }
        }

        /// <summary>
        /// Gets the type of message this water quality log entry represents.
        /// </summary>
        /// <value>The type of message this water quality log entry represents.</value>
        public TraceEventType Type {
            get {
                return type;
            }
        }

        /// <summary>
        /// Gets the message this water quality log entry represents.
        /// </summary>
        /// <value>The message this water quality log entry represents.</value>
        public string Message {
            get {
                return message;
            }
        }

        /// <summary>
        /// Gets the user that performed the action that resulted in this water quality log entry.
        /// </summary>
        /// <value>The user that performed the action that resulted in this water quality log entry.</value>
        public string User {
            get {
                return user;
            }
        }
        #endregion
    }
}
