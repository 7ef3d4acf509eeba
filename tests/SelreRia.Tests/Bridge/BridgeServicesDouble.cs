/*
 * Gives the HTTP bridge's routes one object that stands in for every host service: each provider
 * property returns the object itself, so whatever a route asks lands on the in-memory data a test
 * puts in the public properties. Calls that carry input (assistant questions, intents, metadata
 * lookups, logout) are appended to Calls as one string each, app events go to Events, and every
 * logger made by GetHttpLogger writes into the one shared Log list. Appends to those three lists
 * lock the list itself. Lookups answer null for absent keys, and both assistant overloads hand
 * back the same Answer list whatever is asked. Members outside the routes throw
 * NotImplementedException, so a route that unexpectedly needs one fails its test.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Shared;
using Shared.Assistant;
using Shared.Constants;
using Shared.Data.Repository;
using Shared.Metadata;
using Shared.Models;
using Shared.Notification;
using Shared.Salesflow;

namespace SelreRia.Tests.Bridge
{
    /// <summary>
    /// The host's side of the contract as the HTTP bridge's routes reach it: each provider the routes use is this
    /// object, holding the test's data and recording what the routes hand it. Members no route reaches throw.
    /// </summary>
    internal sealed class BridgeServicesDouble : IServiceInteractions, IMetadataProvider, ISourcesProvider,
        IDeviceInfoProvider, IAppEvents, ISettingsProvider, IUserInfoProvider, IAssistanceProvider,
        ICustomizationsProvider
    {
        /// <summary>
        /// Keyed by object name; GetObjectMetadata answers null for any name not added, which the
        /// metadata route serves as the JSON literal null.
        /// </summary>
        public Dictionary<string, MetadataObject> Metadata { get; } = new Dictionary<string, MetadataObject>();

        /// <summary>
        /// Null until a test sets it. The divisionMap route reads it without going through
        /// GetObjectMetadata, so no "metadata:" entry is recorded for it, and a null map is
        /// answered as an empty object.
        /// </summary>
        public Dictionary<string, int> DivisionMap { get; set; }

        /// <summary>
        /// This and the following data properties stay null until a test assigns them, and each is
        /// handed to its route unchanged.
        /// </summary>
        public Source[] Sources { get; set; }

        public DeviceInfo DeviceInfo { get; set; }

        public UserInfo UserInfo { get; set; }

        /// <summary>
        /// The customizations document; the customizations test compares the route's answer with it
        /// by deep JSON equality.
        /// </summary>
        public JObject Data { get; set; }

        public LanguageSetting[] Languages { get; set; }

        /// <summary>
        /// Backs GetValue and SetValue; SetValue overwrites an existing key, so posting "light" for
        /// "theme" replaces "dark".
        /// </summary>
        public Dictionary<string, string> Settings { get; } = new Dictionary<string, string>();

        /// <summary>
        /// LoadMessagesAsync returns this same list instance and SaveMessageAsync appends to it, so
        /// a saved message shows up here as the last entry.
        /// </summary>
        public List<MessageModel> History { get; } = new List<MessageModel>();

        /// <summary>
        /// Both GetAssistanceAsync overloads return this one list whatever is asked, so a test
        /// fills it once and checks the answer of ask and intent alike.
        /// </summary>
        public List<MessageModel> Answer { get; } = new List<MessageModel>();

        /// <summary>What the routes handed over, one line a call ("ask:hello", "intent:greet:{...}", "logout").</summary>
        public List<string> Calls { get; } = new List<string>();

        /// <summary>
        /// Filled by NotifyEvent; Subscribe throws, so an event reaches a test only through this
        /// list.
        /// </summary>
        public List<AppEventData> Events { get; } = new List<AppEventData>();

        /// <summary>Every logger line written through <see cref="GetHttpLogger"/>.</summary>
        public List<LogLine> Log { get; } = new List<LogLine>();

        /// <summary>
        /// Every provider property returns this instance, so whichever provider a route reaches
        /// for, its reads and calls meet the same lists and properties.
        /// </summary>
        public IMetadataProvider MetadataProvider => this;
        public ISourcesProvider SourcesProvider => this;
        public IDeviceInfoProvider DeviceInfoProvider => this;
        public IAppEvents AppEvents => this;
        public ISettingsProvider SettingsProvider => this;
        public IUserInfoProvider UserInfoProvider => this;
        public IAssistanceProvider AssistanceProvider => this;
        public ICustomizationsProvider CustomizationsProvider => this;

        /// <summary>
        /// Each call makes a new Logger tagged with the given domain and name; all of them write
        /// into the one Log list.
        /// </summary>
        public IVelririxLogger GetHttpLogger(string domain, string name)
        {
            return new Logger(this, domain, name);
        }

        public void Logout()
        {
            // Logout has no other effect here; the logout route's test checks that this is the
            // only recorded call.
            Record("logout");
        }

        public MetadataObject GetObjectMetadata(string objectName)
        {
            // Recorded before the lookup, so a miss is recorded too: asking for "Account" adds
            // "metadata:Account" whether or not it is in Metadata.
            Record("metadata:" + objectName);
            return Metadata.TryGetValue(objectName, out var metadata) ? metadata : null;
        }

        public void NotifyEvent(AppEventData e)
        {
            lock (Events)
            {
                Events.Add(e);
            }
        }

        public LanguageSetting[] SupportedLanguages() => Languages;

        /// <summary>
        /// A missing key answers null instead of throwing, which the settings route serves as the
        /// JSON literal null.
        /// </summary>
        public string GetValue(string key) => Settings.TryGetValue(key, out var value) ? value : null;

        public Task SetValue(string key, string value)
        {
            // Stored synchronously; the returned task is already complete.
            Settings[key] = value;
            return Task.CompletedTask;
        }

        public Task<List<MessageModel>> LoadMessagesAsync() => Task.FromResult(History);

        public Task<List<MessageModel>> GetAssistanceAsync(MessageModel message)
        {
            // The null-conditional lets a null message through: it records "ask:" with nothing
            // after it; a message with ContentData "hello" records "ask:hello".
            Record("ask:" + message?.ContentData);
            return Task.FromResult(Answer);
        }

        public Task<List<MessageModel>> GetAssistanceAsync(string intent, JObject args)
        {
            // Formatting.None serializes the arguments compactly, so a body of {"who":"ann"} for
            // intent "greet" records as intent:greet:{"who":"ann"}; null arguments leave nothing
            // after the second colon.
            Record("intent:" + intent + ":" + args?.ToString(Newtonsoft.Json.Formatting.None));
            return Task.FromResult(Answer);
        }

        public async Task SaveMessageAsync(MessageModel newMessage)
        {
            // Task.Yield makes the method return an incomplete task first, so the append runs as
            // its continuation rather than inside the call.
            await Task.Yield();
            History.Add(newMessage);
        }

        private void Record(string call)
        {
            // Locking on the list itself means appends from different calls never interleave.
            lock (Calls)
            {
                Calls.Add(call);
            }
        }

        /// <summary>
        /// One entry per logger call, holding the logger's domain and name together with the level,
        /// message, method name and exception of that call.
        /// </summary>
        internal sealed class LogLine
        {
            public string Domain;
            public string Name;
            public string Level;
            public string Data;
            public string Method;
            public Exception Error;
        }

        /// <summary>
        /// Carries the owner and the domain and name given to GetHttpLogger, and writes into the
        /// owner's Log.
        /// </summary>
        private sealed class Logger : IVelririxLogger
        {
            private readonly BridgeServicesDouble _owner;
            private readonly string _domain;
            private readonly string _name;

            public Logger(BridgeServicesDouble owner, string domain, string name)
            {
                _owner = owner;
                _domain = domain;
                _name = name;
            }

            /// <summary>
            /// Each level method passes its level as an upper-case string; Debug, Trace and Info
            /// take no exception, so their lines always hold a null Error.
            /// </summary>
            public void Debug(string data, string methodName = "") => Write("DEBUG", data, null, methodName);
            public void Trace(string data, string methodName = "") => Write("TRACE", data, null, methodName);
            public void Info(string data, string methodName = "") => Write("INFO", data, null, methodName);
            public void Error(string data, Exception ex = null, string methodName = "") => Write("ERROR", data, ex, methodName);
            public void Fatal(string data, Exception ex = null, string methodName = "") => Write("FATAL", data, ex, methodName);

            private void Write(string level, string data, Exception error, string method)
            {
                // Locks the owner's list, shared with every other logger made by the same owner.
                lock (_owner.Log)
                {
                    _owner.Log.Add(new LogLine { Domain = _domain, Name = _name, Level = level, Data = data, Method = method, Error = error });
                }
            }
        }

        // Not reached by the routes under test.
        public RepoFactory RepoFactory => throw new NotImplementedException();
        public AmoRuntime AmoRuntime => throw new NotImplementedException();
        public CustomActionsStore CustomActionsStore => throw new NotImplementedException();
        public SalesflowManager SalesflowManager => throw new NotImplementedException();
        public IVelririxLogFactory LogFactory => throw new NotImplementedException();
        public IReferenceProvider ReferenceProvider => throw new NotImplementedException();
        public IRepoProvider RepoProvider => throw new NotImplementedException();
        public IClientServiceProvider ClientServiceProvider => throw new NotImplementedException();
        public IDbConfigProvider DbConfigProvider => throw new NotImplementedException();
        public IInstallerProvider InstallerProvider => throw new NotImplementedException();
        public INotificationProvider NotificationProvider => throw new NotImplementedException();
        public IDevDebugInfo DevDebugInfoProvider => throw new NotImplementedException();
        public void ReloadMetadata() => throw new NotImplementedException();
        public void LaunchDebugConsole() => throw new NotImplementedException();
        public IDisposable Subscribe(IObserver<AppEventData> subscriber) => throw new NotImplementedException();
        public string[] SourceTypes => throw new NotImplementedException();
        public Source SalesforceSource => throw new NotImplementedException();
        public Source SyriVexSource => throw new NotImplementedException();
        public Source EvleVexSource => throw new NotImplementedException();
        public Source CurrentCrmSource => throw new NotImplementedException();
        public Source GetSourceById(int id) => throw new NotImplementedException();
        public SharedConstants.SourceType GetSourceTypeById(int id) => throw new NotImplementedException();
        public Source GetSourceByType(string sourceType) => throw new NotImplementedException();
        public Source GetSourceByType(SharedConstants.SourceType sourceType) => throw new NotImplementedException();
        public bool IsCurrentDevice(Source source) => throw new NotImplementedException();
        public Task<KeyValuePair<string, long>[]> GetRecentContacts() => throw new NotImplementedException();
        public Task<string[]> GetFavoriteContacts() => throw new NotImplementedException();
        public Task SaveRecentContacts(KeyValuePair<string, long>[] contacts) => throw new NotImplementedException();
        public Task SaveFavoriteContacts(string[] contacts) => throw new NotImplementedException();
        public T GetCustomization<T>(string key) => throw new NotImplementedException();
        public string GetCompanyName() => throw new NotImplementedException();
        public bool CanCreateStandardObject(string objectType, bool local) => throw new NotImplementedException();
        public bool CanEditStandardObject(string objectType, bool local) => throw new NotImplementedException();
    }
}
