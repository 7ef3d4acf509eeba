/*
 * Backs a developer console whose pages are picked by an integer Mode, each page being one of the
 * nested view models declared below. The constructor builds every page model and then wires four
 * subscriptions: sync status events feed the sync page, app events from the event bus feed the
 * events, formula and salesflow pages, a two-second timer polls the application state, and logger
 * lines are split into rows for the logs page. Each subscription callback hands its change to the
 * service context's dispatcher, so page collections and properties are changed on the dispatcher's
 * thread and not on the thread that raised the event. Several page commands do not touch their own
 * page; they publish events on the bus, and those events come back through the constructor's
 * subscriber. Dispose releases the four subscriptions, which are the only ones the shown code
 * creates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Data.SQLite;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using Newtonsoft.Json;
using Shared;
using Shared.DbConfig;
using Shared.Models;
using SelreRia.Db;
using SelreRia.Models;
using SelreRia.Models.Sync;
using SelreRia.Utilities;

namespace SelreRia.ViewModels
{
    public class DevConsoleVm : VmBase, IDisposable
    {
        /// <summary>
        /// Shared application services: user, state manager, sync manager, event bus and
        /// dispatcher; every subscription below goes through it.
        /// </summary>
        private readonly ServiceContext _serviceContext;
        /// <summary>
        /// One of the ModeOptions constants, chosen by the view to show a page; nothing here checks
        /// the range.
        /// </summary>
        private int _mode;
        private DevAppInfoVm _appInfo;
        private DevAppEventsVm _events;
        private DevLogsVm _logs;
        /// <summary>
        /// The four subscription handles that Dispose releases; each is nulled after disposal so a
        /// second Dispose call does nothing.
        /// </summary>
        private IDisposable _eventObserver;
        private IDisposable _stateObserver;
        private IDisposable _logObserver;
        /// <summary>
        /// Null until a sync subscription is made, either in the constructor when content is
        /// already ready or on the first Login event.
        /// </summary>
        private IDisposable _syncObserver;
        private DevDbVm _database;
        private DevSyncVm _syncs;
        private DevChatVm _assistant;
        private DevModVm _liveUpdates;
        private DevReplicatorVm _replicatorVm;
        private DevContactReplicatorVm _replicatorContactVm;
        private DevDataGenerator _dataGenerator;
        private DevDbConfigVm _dbConfigVm;
        private DevFormulasVm _formulasVm;
        private DevSalesflowVm _salesflowVm;
        private DevSkipValidationVm _skipValidationVmConfig;

        /// <summary>
        /// The console's pages, the values of <see cref="Mode"/>.
        /// </summary>
        public static class ModeOptions
        {
            /// <summary>The application information page.</summary>
            public const int AppInfo = 0;

            /// <summary>The app events page.</summary>
            public const int Events = 1;

            /// <summary>The logs page.</summary>
            public const int Logs = 2;

            /// <summary>The sync history page.</summary>
            public const int SyncHistory = 3;

            /// <summary>The databases page.</summary>
            public const int Database = 4;

            /// <summary>The assistant chat page.</summary>
            public const int VelririxAssistant = 5;

            /// <summary>The live updates page.</summary>
            public const int LiveUpdates = 6;

            /// <summary>The record replication page.</summary>
            public const int Replicate = 7;

            /// <summary>The test data page.</summary>
            public const int Tests = 8;

            /// <summary>The formulas page.</summary>
            public const int Formulas = 9;

            /// <summary>The salesflow contexts page.</summary>
            public const int Salesflow = 10;

            /// <summary>The skipped validations page.</summary>
            public const int SkipValidation = 11;
        }

        /// <summary>
        /// The active page; the setter raises a change only when the value differs, so setting the
        /// same page twice notifies once.
        /// </summary>
        public int Mode
        {
            get { return _mode; }
            set
            {
                if (value == _mode)
                {
                    return;
                }
                _mode = value;
                OnPropertyChanged(nameof(Mode));
            }
        }

        public DevAppInfoVm AppInfo
        {
            get { return _appInfo; }
            set
            {
                if (Equals(value, _appInfo))
                {
                    return;
                }
                _appInfo = value;
                OnPropertyChanged(nameof(AppInfo));
            }
        }

        public DevAppEventsVm Events
        {
            get { return _events; }
            set
            {
                if (Equals(value, _events))
                {
                    return;
                }
                _events = value;
                OnPropertyChanged(nameof(Events));
            }
        }

        public DevLogsVm Logs
        {
            get { return _logs; }
            set
            {
                if (Equals(value, _logs))
                {
                    return;
                }
                _logs = value;
                OnPropertyChanged(nameof(Logs));
            }
        }

        public DevDbVm Database
        {
            get { return _database; }
            set
            {
                if (Equals(value, _database))
                {
                    return;
                }
                _database = value;
                OnPropertyChanged(nameof(Database));
            }
        }

        public DevChatVm Assistant
        {
            get { return _assistant; }
            set
            {
                if (Equals(value, _assistant))
                {
                    return;
                }
                _assistant = value;
                OnPropertyChanged(nameof(Assistant));
            }
        }

        public DevSyncVm Syncs
        {
            get { return _syncs; }
            set
            {
                if (Equals(value, _syncs))
                {
                    return;
                }
                _syncs = value;
                OnPropertyChanged(nameof(Syncs));
            }
        }

        /// <summary>
        /// Unlike the other page properties, this setter raises a change even when the same
        /// instance is assigned again.
        /// </summary>
        public DevModVm LiveUpdates
        {
            get { return _liveUpdates; }
            set
            {
                _liveUpdates = value;
                OnPropertyChanged(nameof(LiveUpdates));
            }
        }

        public DevReplicatorVm ReplicatorVm
        {
            get { return _replicatorVm; }
            set
            {
                if (Equals(value, _replicatorVm))
                {
                    return;
                }
                _replicatorVm = value;
                OnPropertyChanged(nameof(ReplicatorVm));
            }
        }
        
        public DevContactReplicatorVm ReplicatorContactVm
        {
            get { return _replicatorContactVm; }
            set
            {
                if (Equals(value, _replicatorContactVm))
                {
                    return;
                }
                _replicatorContactVm = value;
                OnPropertyChanged(nameof(ReplicatorContactVm));
            }
        }

        public DevDataGenerator DataGenerator
        {
            get { return _dataGenerator; }
            set
            {
                if (Equals(value, _dataGenerator))
                {
                    return;
                }
                _dataGenerator = value;
                OnPropertyChanged(nameof(DataGenerator));
            }
        }

        public DevDbConfigVm DbConfigVm
        {
            get { return _dbConfigVm; }
            set
            {
                if (Equals(value, _dbConfigVm))
                {
                    return;
                }
                _dbConfigVm = value;
                OnPropertyChanged(nameof(DbConfigVm));
            }
        }
        
        public DevFormulasVm FormulasVm
        {
            get { return _formulasVm; }
            set
            {
                if (Equals(value, _formulasVm))
                {
                    return;
                }
                _formulasVm = value;
                OnPropertyChanged(nameof(FormulasVm));
            }
        }
        
        public DevSalesflowVm SalesflowVm
        {
            get { return _salesflowVm; }
            set
            {
                if (Equals(value, _salesflowVm))
                {
                    return;
                }
                _salesflowVm = value;
                OnPropertyChanged(nameof(SalesflowVm));
            }
        }
        
        public DevSkipValidationVm SkipValidationVmConfig
        {
            get { return _skipValidationVmConfig; }
            set
            {
                if (Equals(value, _skipValidationVmConfig))
                {
                    return;
                }
                _skipValidationVmConfig = value;
                OnPropertyChanged(nameof(SkipValidationVmConfig));
            }
        }

        public DevConsoleVm(ServiceContext serviceContext)
        {
            _serviceContext = serviceContext;

            // Api and Env are fixed text; HasUser and User come from the user known at
            // construction and are refreshed later only by Login and Logout events.
            AppInfo = new DevAppInfoVm()
            {
                Api = "https://production-api.example",
                Env = "Production",
                HasUser = _serviceContext.User != null,
                User = _serviceContext.User?.Info
            };

            // Each page model is built once here and lives as long as the console; the last three
            // receive the service context because their commands or setters reach into its
            // services.
            Events = new DevAppEventsVm();
            Logs = new DevLogsVm();
            Database = new DevDbVm();
            Syncs = new DevSyncVm();
            Assistant = new DevChatVm();
            LiveUpdates = new DevModVm();
            ReplicatorVm = new DevReplicatorVm();
            ReplicatorContactVm = new DevContactReplicatorVm();
            DataGenerator = new DevDataGenerator();
            DbConfigVm = new DevDbConfigVm();
            FormulasVm = new DevFormulasVm(_serviceContext);
            SalesflowVm = new DevSalesflowVm(_serviceContext);
            SkipValidationVmConfig = new DevSkipValidationVm(_serviceContext);

            // Sync status is subscribed to at once only when content is ready at construction;
            // otherwise the Login branch below makes the subscription when a user logs in.
            if (_serviceContext.StateManager.CurrentState == StateManager.State.ContentReady)
            {
                // Status events may arrive off the UI thread, so each one is queued to the
                // dispatcher before DevSyncVm.Add changes its collections.
                _syncObserver = _serviceContext.SyncManager.StatusSink.Subscribe(s =>
                {
                    _serviceContext.Dispatcher.InvokeAsync(() => { Syncs.Add(s); });
                });
            }

            // Every bus event is handled on the dispatcher: the switch updates a specific page for
            // some event codes, and then the event is always appended to the events page,
            // including the codes that the switch handled.
            _eventObserver = _serviceContext.EventBus.Subscribe(System.Reactive.Observer.Create<AppEventData>(x =>
            {
                _serviceContext.Dispatcher.InvokeAsync(() =>
                {
                    switch (x.Event)
                    {
                        // A login refreshes the user shown on the info page and replaces the sync
                        // subscription, disposing any previous one first so repeated logins leave
                        // a single subscription and each status event is added once.
                        case AppEvent.Login:
                            AppInfo.User = _serviceContext.User?.Info;
                            AppInfo.HasUser = _serviceContext.User != null;
                            _syncObserver?.Dispose();
                            _syncObserver = _serviceContext.SyncManager.StatusSink.Subscribe(s =>
                            {
                                _serviceContext.Dispatcher.InvokeAsync(() => { Syncs.Add(s); });
                            });
                            break;
                        // Logout clears only the shown user; the sync subscription made at login
                        // stays active.
                        case AppEvent.Logout:
                            AppInfo.HasUser = false;
                            AppInfo.User = null;
                            break;
                        // The "as" cast yields null when the event is not a FormulaEvent, and
                        // FormulasVm.Add then matches none of its type cases and adds nothing.
                        case AppEvent.FormulaError:
                            FormulasVm.Add(x as FormulaEvent);
                            break;
                        // Same pattern as above: a non-SalesflowEvent arrives as null and
                        // DevSalesflowVm.Handle ignores it because no type case matches null.
                        case AppEvent.SalesflowContextChanged:
                            SalesflowVm.Handle(x as SalesflowEvent);
                            break;
                    }
                    // Uses the local time at dispatch, not at publication, so the timestamp can
                    // trail the event by however long the dispatcher queue takes.
                    Events.Add(x, DateTime.Now);
                });
            }));
            // Observable.Interval ticks on a timer thread every two seconds, so the read of the
            // current state is queued to the dispatcher; the AppState setter ignores equal
            // strings, so a change is raised only when the state name changes.
            _stateObserver = Observable.Interval(TimeSpan.FromSeconds(2)).Subscribe(x => { _serviceContext.Dispatcher.InvokeAsync(() => { AppInfo.AppState = _serviceContext.StateManager.CurrentState.ToString(); }); });
            // Each log line is split on '|' into at least six fields, for example "d
            // t|L|S|c1|c2|msg" gives Timestamp "t", Level "L", Source "S", Code "c1|c2" and Text
            // "msg".
            _logObserver = Logger.LogSink.Subscribe(x =>
            {
                // The split runs on the logging thread; a line with fewer than six fields, or a
                // first field without a space, throws IndexOutOfRangeException here before
                // anything is queued.
                string[] s = x.Log.Split('|');
                
                _serviceContext.Dispatcher.InvokeAsync(() =>
                {
                    // Timestamp keeps only the second space-separated token of the first field;
                    // any fields after the sixth are not included in the row.
                    Logs.Items.Add(new DevLogsVm.LogVm
                    {
                        Timestamp = s[0].Split(' ')[1],
                        Level = s[1],
                        Source = s[2],
                        Code = $"{s[3]}|{s[4]}",
                        Text = s[5]
                    });
                });
            });
        }

        /// <summary>
        /// Releases the four subscriptions in turn; after this, no bus, state, log or sync callback
        /// reaches the page models.
        /// </summary>
        public void Dispose()
        {
            _eventObserver?.Dispose();
            _eventObserver = null;
            _stateObserver?.Dispose();
            _stateObserver = null;
            _logObserver?.Dispose();
            _logObserver = null;
            _syncObserver?.Dispose();
            _syncObserver = null;
        }

        /// <summary>
        /// Values shown on the application information page; HasUser and User are changed by the
        /// console's Login and Logout handling, AppState by the two-second poll.
        /// </summary>
        public class DevAppInfoVm : VmBase
        {
            private UserInfo _user;
            private string _api;
            private string _env;
            private bool _hasUser;
            private string _appState;

            public string Env
            {
                get { return _env; }
                set
                {
                    if (value == _env)
                    {
                        return;
                    }
                    _env = value;
                    OnPropertyChanged(nameof(Env));
                }
            }

            public string Api
            {
                get { return _api; }
                set
                {
                    if (value == _api)
                    {
                        return;
                    }
                    _api = value;
                    OnPropertyChanged(nameof(Api));
                }
            }

            public bool HasUser
            {
                get { return _hasUser; }
                set
                {
                    if (value == _hasUser)
                    {
                        return;
                    }
                    _hasUser = value;
                    OnPropertyChanged(nameof(HasUser));
                }
            }

            public UserInfo User
            {
                get { return _user; }
                set
                {
                    if (Equals(value, _user))
                    {
                        return;
                    }
                    _user = value;
                    OnPropertyChanged(nameof(User));
                }
            }

            public string AppState
            {
                get { return _appState; }
                set
                {
                    if (value == _appState)
                    {
                        return;
                    }
                    _appState = value;
                    OnPropertyChanged(nameof(AppState));
                }
            }
        }

        /// <summary>
        /// Event history page; each bus event becomes one text row with a timestamp, appended in
        /// arrival order.
        /// </summary>
        public class DevAppEventsVm : VmBase
        {

            /// <summary>
            /// One row of the history: the event rendered as text plus the time passed in by the
            /// caller.
            /// </summary>
            public class TimestampedAppEventData
            {
                public string Event { get; set; }
                public DateTime Timestamp { get; set; }
            }

            private ObservableCollection<TimestampedAppEventData> _events;

            public ObservableCollection<TimestampedAppEventData> Events
            {
                get { return _events; }
                set
                {
                    if (Equals(value, _events))
                    {
                        return;
                    }
                    _events = value;
                    OnPropertyChanged(nameof(Events));
                }
            }

            public DevAppEventsVm()
            {
                Events = new ObservableCollection<TimestampedAppEventData>();
            }

            /// <summary>
            /// Formats the event by its code; the Navigate, SyncUpdate, SettingsUpdate and
            /// DataModified cases assume the event object is the matching subclass, because a
            /// failed "as" cast gives null and reading its member then throws
            /// NullReferenceException.
            /// </summary>
            public void Add(AppEventData appEventData, DateTime timestamp)
            {
                switch (appEventData.Event)
                {
                    case AppEvent.Navigate:
                        var navEvent = appEventData as AppNavigateEventData;
                        Events.Add(new TimestampedAppEventData
                        {
                            Event = $"Event={appEventData.Event}, NavigateTo={navEvent.NavigateTo}",
                            Timestamp = timestamp
                        });
                        break;
                    case AppEvent.SyncUpdate:
                        var syncUpdateEvent = appEventData as AppSyncEventData;
                        Events.Add(new TimestampedAppEventData
                        {
                            Event = $"Event={appEventData.Event}, UpdateType={syncUpdateEvent.Update}",
                            Timestamp = timestamp
                        });
                        break;
                    case AppEvent.SettingsUpdate:
                        var settingsEvent = appEventData as AppSettingsEventData;
                        Events.Add(new TimestampedAppEventData
                        {
                            Event = $"Event={appEventData.Event}, Key={settingsEvent.Key}",
                            Timestamp = timestamp
                        });
                        break;
                    // Lists every modified item as "Type : Modification", for example two items
                    // (Contact, Update) and (Account, Delete) give "Event=DataModified, M=Contact
                    // : Update, Account : Delete".
                    case AppEvent.DataModified:
                        var dataModEvent = appEventData as DataModifiedEvent;
                        Events.Add(new TimestampedAppEventData
                        {
                            Event = $"Event={appEventData.Event}, M={string.Join(", ", dataModEvent.ModifiedItems.Select(e => e.Type + " : " + e.Modification).ToArray())}",
                            Timestamp = timestamp
                        });
                        break;
                    // Any other code is shown by name alone, with no detail taken from the event
                    // object.
                    default:
                        Events.Add(new TimestampedAppEventData { Event = $"Event={appEventData.Event}", Timestamp = timestamp});
                        break;
                }
            }
        }

        /// <summary>
        /// Log page; rows are added by the console's log subscription and never removed here, so
        /// the list grows for the life of the console.
        /// </summary>
        public class DevLogsVm : VmBase
        {
            /// <summary>
            /// One parsed log line; plain auto properties that raise no change notifications, so a
            /// row is meant to be filled once when it is created.
            /// </summary>
            public class LogVm : VmBase
            {
                public string Timestamp { get; set; }
                public string Level { get; set; }
                public string Source { get; set; }
                public string Code { get; set; }
                public string Text { get; set; }
            }
            
            private ObservableCollection<LogVm> _items;

            public ObservableCollection<LogVm> Items
            {
                get { return _items; }
                set
                {
                    if (Equals(value, _items))
                    {
                        return;
                    }
                    _items = value;
                    OnPropertyChanged(nameof(Items));
                }
            }

            public DevLogsVm()
            {
                Items = new ObservableCollection<LogVm>();
            }
        }

        /// <summary>
        /// Database browser page: a command picks one of two SQLite databases, lists its tables,
        /// and selecting a table loads all of its rows into Data.
        /// </summary>
        public class DevDbVm : VmBase
        {
            /// <summary>
            /// The connection string of the chosen database, shown with one key=value part per
            /// line.
            /// </summary>
            private string _cxString;

            private string[] _tables;

            private ICommand _cmdAppDb;
            private ICommand _cmdContentDb;
            /// <summary>
            /// The context of the database picked last; SelectedTable reads its connection string,
            /// so it stays null until one of the two commands has run.
            /// </summary>
            private DbContext _ctx;
            private string _selectedTable;
            private DataView _data;

            public string CxString
            {
                get { return _cxString; }
                set
                {
                    if (value == _cxString)
                    {
                        return;
                    }
                    _cxString = value;
                    OnPropertyChanged(nameof(CxString));
                }
            }

            public string[] Tables
            {
                get { return _tables; }
                set
                {
                    if (Equals(value, _tables))
                    {
                        return;
                    }
                    _tables = value;
                    OnPropertyChanged(nameof(Tables));
                }
            }

            /// <summary>
            /// Setting a new name loads that table; null or empty only clears the selection and
            /// leaves the previous Data shown.
            /// </summary>
            public string SelectedTable
            {
                get { return _selectedTable; }
                set
                {
                    if (value == _selectedTable)
                    {
                        return;
                    }
                    
                    _selectedTable = value;
                    OnPropertyChanged(nameof(SelectedTable));
                    
                    // Selecting the same name again, even after switching databases, returns early
                    // above and does not reload.
                    if (string.IsNullOrEmpty(_selectedTable))
                    {
                        return;
                    }

                    try
                    {
                        // A separate SQLite connection built from the context's connection string
                        // is used, so loading a table does not depend on the context's own
                        // connection state.
                        var conn = new SQLiteConnection(_ctx.Database.Connection.ConnectionString);
                        conn.Open();
                        var ds = new DataSet();
                        // The name is wrapped in double quotes with inner quotes doubled, so a
                        // table named my"t is queried as "my""t".
                        new SQLiteDataAdapter("SELECT * FROM \"" + _selectedTable.Replace("\"", "\"\"") + "\"", conn).Fill(ds);
                        // Data changes only when the fill succeeds; any failure, including a null
                        // _ctx before either command has run, lands in the empty catch and leaves
                        // the earlier Data in place.
                        Data = ds.Tables[0].DefaultView;
                        conn.Close();
                    }
                    catch
                    {
                    }


                }
            }

            public ICommand CmdAppDb
            {
                get { return _cmdAppDb; }
                set
                {
                    if (Equals(value, _cmdAppDb))
                    {
                        return;
                    }
                    _cmdAppDb = value;
                    OnPropertyChanged(nameof(CmdAppDb));
                }
            }

            public ICommand CmdContentDb
            {
                get { return _cmdContentDb; }
                set
                {
                    if (Equals(value, _cmdContentDb))
                    {
                        return;
                    }
                    _cmdContentDb = value;
                    OnPropertyChanged(nameof(CmdContentDb));
                }
            }

            public DataView Data
            {
                get { return _data; }
                set
                {
                    if (Equals(value, _data))
                    {
                        return;
                    }
                    _data = value;
                    OnPropertyChanged(nameof(Data));
                }
            }
            
            /// <summary>
            /// Both commands do the same work against different databases: show the connection
            /// string, create a new context, then read the table list.
            /// </summary>
            public DevDbVm()
            {
                CmdAppDb = new AppCmd(() =>
                {
                    // Splitting on ';' and joining with line breaks turns "a=1;b=2" into two lines
                    // for display.
                    CxString = string.Join(Environment.NewLine, DbHelper.GetConnectionString("app.db").Split(';'));
                    // Replaces the previous context, so later table selections read from this
                    // database.
                    _ctx = new Db.Contexts.AppDbContext();
                    try
                    {
                        var tmp = new List<string>();
                        using (var command = _ctx.Database.Connection.CreateCommand())
                        {
                            // sqlite_master holds the schema; rows of type 'table' give the table
                            // names.
                            command.CommandText = "SELECT name from sqlite_master WHERE type='table'";
                            _ctx.Database.Connection.Open();
                            using (DbDataReader reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // sqlite_sequence is SQLite's internal table for AUTOINCREMENT
                                    // counters and is left out of the list.
                                    if (reader.GetString(0) != "sqlite_sequence")
                                    {
                                        tmp.Add(reader.GetString(0));
                                    }
                                }
                            }

                            _ctx.Database.Connection.Close();
                        }

                        // Tables is assigned only after the whole list is read; if the query
                        // fails, the catch leaves the previous list showing even though CxString
                        // and _ctx already point at the new database.
                        Tables = tmp.ToArray();
                    }
                    catch
                    {
                    }
                });
                // Same steps as CmdAppDb, for the content database and its context.
                CmdContentDb = new AppCmd(() =>
                {
                    CxString = string.Join(Environment.NewLine,DbHelper.GetConnectionString("db.sqlite").Split(';'));
                    _ctx = new Db.Contexts.ContentDbContext();
                    try
                    {
                        var tmp = new List<string>();
                        using (var command = _ctx.Database.Connection.CreateCommand())
                        {
                            command.CommandText = "SELECT name from sqlite_master WHERE type='table'";
                            _ctx.Database.Connection.Open();
                            using (DbDataReader reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    if (reader.GetString(0) != "sqlite_sequence")
                                    {
                                        tmp.Add(reader.GetString(0));
                                    }
                                }
                            }

                            _ctx.Database.Connection.Close();
                        }

                        Tables = tmp.ToArray();
                    }
                    catch
                    {
                    }
                });
            }
        }

        /// <summary>
        /// Sync history page: one entry per sync name, each holding the events of its latest run.
        /// </summary>
        public class DevSyncVm : VmBase
        {
            /// <summary>
            /// One state change within a run: the state name and the timestamp carried by the
            /// status event.
            /// </summary>
            public class RunItem
            {
                public string Event { get; set; }
                public DateTime Timestamp { get; set; }
            }
            
            /// <summary>
            /// The events of one run, kept in arrival order.
            /// </summary>
            public class Run : VmBase
            {
                private ObservableCollection<RunItem> _items;

                public ObservableCollection<RunItem> Items
                {
                    get { return _items; }
                    set
                    {
                        if (Equals(value, _items))
                        {
                            return;
                        }
                        _items = value;
                        OnPropertyChanged(nameof(Items));
                    }
                }

                public Run()
                {
                    Items = new ObservableCollection<RunItem>();
                }
            }
            
            /// <summary>
            /// One named sync; Running follows the latest Running, Completed or Failed state seen
            /// after the entry was created.
            /// </summary>
            public class SyncItem : VmBase
            {
                private Run _latestRun;
                private string _name;
                private bool _running;

                public string Name
                {
                    get { return _name; }
                    set
                    {
                        if (value == _name)
                        {
                            return;
                        }
                        _name = value;
                        OnPropertyChanged(nameof(Name));
                    }
                }

                public Run LatestRun
                {
                    get { return _latestRun; }
                    set
                    {
                        if (Equals(value, _latestRun))
                        {
                            return;
                        }
                        _latestRun = value;
                        OnPropertyChanged(nameof(LatestRun));
                    }
                }
                public bool Running
                {
                    get { return _running; }
                    set
                    {
                        if (value == _running)
                        {
                            return;
                        }
                        _running = value;
                        OnPropertyChanged(nameof(Running));
                    }
                }
            }
            private ObservableCollection<SyncItem> _items;

            public ObservableCollection<SyncItem> Items
            {
                get { return _items; }
                set
                {
                    if (Equals(value, _items))
                    {
                        return;
                    }
                    _items = value;
                    OnPropertyChanged(nameof(Items));
                }
            }

            public DevSyncVm()
            {
                Items = new ObservableCollection<SyncItem>();
            }

           /// <summary>
           /// Finds the entry by Name, creating it on first sight; after that a Running state
           /// starts a fresh run by clearing the kept events.
           /// </summary>
           public void Add(SyncManager.SyncStatusEvent syncStatusEvent)
            {
                var syncItem = Items.FirstOrDefault(x => x.Name == syncStatusEvent.Name);

                // The first event for a name only creates the entry and records that event;
                // Running is left false even when that first state is Running.
                if (syncItem == null)
                {
                    syncItem = new SyncItem
                    {
                        Name = syncStatusEvent.Name,
                        LatestRun = new Run()
                    };
                    Items.Add(syncItem);
                    syncItem.LatestRun.Items.Add(new RunItem()
                    {
                        Event = syncStatusEvent.State.ToString(),
                        Timestamp = syncStatusEvent.Timestamp
                    });
                }
                else
                {
                    // Trace: A Running (new entry) keeps [Running] with Running false; A Completed
                    // makes [Running, Completed] with Running false; A Running again clears to
                    // [Running] and sets Running true.
                    switch (syncStatusEvent.State)
                    {
                        case SyncManager.SyncState.Running:
                            syncItem.LatestRun.Items.Clear();
                            syncItem.Running = true;
                            break;
                        case SyncManager.SyncState.Completed:
                        // Completed and Failed both end the run; any other state is only recorded.
                        case SyncManager.SyncState.Failed:
                            syncItem.Running = false;
                            break;
                    }
                    syncItem.LatestRun.Items.Add(new RunItem()
                    {
                        Event = syncStatusEvent.State.ToString(),
                        Timestamp = syncStatusEvent.Timestamp
                    });
                }
            } 
        }
        
        /// <summary>
        /// Assistant page: sends Query to the assistant service and shows the reply as indented
        /// JSON.
        /// </summary>
        public class DevChatVm : VmBase
        {
            private string _query;
            private ICommand _cmdAsk;
            private string _response;

            public string Query
            {
                get { return _query; }
                set
                {
                    if (value == _query)
                    {
                        return;
                    }
                    _query = value;
                    OnPropertyChanged(nameof(Query));
                }
            }

            public ICommand CmdAsk
            {
                get { return _cmdAsk; }
                set
                {
                    if (Equals(value, _cmdAsk))
                    {
                        return;
                    }
                    _cmdAsk = value;
                    OnPropertyChanged(nameof(CmdAsk));
                }
            }

            public string Response
            {
                get { return _response; }
                set
                {
                    if (value == _response)
                    {
                        return;
                    }
                    _response = value;
                    OnPropertyChanged(nameof(Response));
                }
            }

            public DevChatVm()
            {
                // Reads the user from ServiceContext.Instance, not from the context given to the
                // console; with no user logged in the command does nothing and Response keeps its
                // old text.
                CmdAsk = new AppCmd(async () =>
                {
                    var user = ServiceContext.Instance.User;
                    if (user != null)
                    {
                        try
                        {
                            // The service is created for each question with the user's DeviceId.
                            var server = new AssistantServer(user.DeviceId);
                            var res = await server.GetAssistance(Query);
                            Response = JsonConvert.SerializeObject(res, Formatting.Indented);
                        }
                        catch (Exception e)
                        {
                            // Any failure is shown as the full exception text in place of a reply,
                            // so the page never throws from this command.
                            Response = e.ToString();
                        }
                    }
                });
            }
        }
        
        /// <summary>
        /// Live updates page: builds one DataModifiedEvent from the entered Id, NewId, Type and
        /// Modification and publishes it on the bus.
        /// </summary>
        public class DevModVm : VmBase
        {
            private string _id;
            private string _type;
            private string _newId;
            private string _modification;

            public string Id
            {
                get { return _id; }
                set
                {
                    _id = value;
                    OnPropertyChanged(nameof(Id));
                }
            }
            
            public string NewId
            {
                get { return _newId; }
                set
                {
                    _newId = value;
                    OnPropertyChanged(nameof(NewId));
                }
            }

            public string Type
            {
                get { return _type; }
                set
                {
                    _type = value;
                    OnPropertyChanged(nameof(Type));
                }
            }

            public ICommand CmdNotify { get; set; }

            /// <summary>
            /// A new array is built on every read; the order sets the list shown and the default
            /// chosen in the constructor.
            /// </summary>
            public string[] Modifications => new[]
            {
                DataModifiedEvent.ModificationType.Update.ToString(),
                DataModifiedEvent.ModificationType.Insert.ToString(),
                DataModifiedEvent.ModificationType.Delete.ToString(),
            };
            public string Modification
            {
                get { return _modification; }
                set
                {
                    _modification = value;
                    OnPropertyChanged(nameof(Modification));
                }
            }

            public DevModVm()
            {
                // Starts with the first entry, the Update name.
                Modification = Modifications.First();
                CmdNotify = new AppCmd(() =>
                {
                    // If Modification does not parse as an enum name, TryParse fails and m keeps
                    // the enum's default value, which is then sent.
                    Enum.TryParse(Modification, out DataModifiedEvent.ModificationType m);
                    // The event carries exactly one modified item; Id, Type and NewId are sent as
                    // entered, null included.
                    var dataModifiedEvent = new DataModifiedEvent(new[] { new DataModifiedEvent.ModifiedItem { Id = Id, Type = Type, NewId = NewId,  Modification = m} });
                    // Because the console subscribes to the same bus, the published event also
                    // appears on the events page as a DataModified row.
                    ServiceContext.Instance.EventBus.NotifyEvent(dataModifiedEvent);
                });
            }
        }
        /// <summary>
        /// Replication page for opportunities: copies the record with the entered Id Count times
        /// through the opportunities repository.
        /// </summary>
        public class DevReplicatorVm : VmBase
        {
            private string _id;
            private int _count;
            private string _prefix;

            public string Id
            {
                get { return _id; }
                set
                {
                    _id = value;
                    OnPropertyChanged(nameof(Id));
                }
            }

            public int Count
            {
                get { return _count; }
                set
                {
                    _count = value;
                    OnPropertyChanged(nameof(Count));
                }
            }

            public string Prefix
            {
                get { return _prefix; }
                set
                {
                    _prefix = value;
                    OnPropertyChanged(nameof(Prefix));
                }
            }

            public ICommand CmdReplicateOppty { get; set; }
            public ICommand CmdReplicateContact { get; set; }
            
            public DevReplicatorVm()
            {
                CmdReplicateOppty = new AppCmd(async () =>
                {
                   // The prefix falls back to "Replicated" when none is entered; Id and Count are
                   // passed as they stand, including a null Id or a zero Count.
                   await ServiceContext.Instance.ServiceInteractions.RepoFactory.GetOpportunitiesLiteRepo().Replicate(_id, _count, Prefix ?? "Replicated");
                });
            }
        }

        /// <summary>
        /// Replication page for contacts: copies Count contacts with a suffix, optionally limited
        /// to one contact type.
        /// </summary>
        public class DevContactReplicatorVm : VmBase
        {
            private int _count;
            private string _suffix;
            private int _selectedContactIndex;
            public int Count
            {
                get { return _count; }
                set
                {
                    _count = value;
                    OnPropertyChanged(nameof(Count));
                }
            }

            public string Suffix
            {
                get { return _suffix; }
                set
                {
                    _suffix = value;
                    OnPropertyChanged(nameof(Suffix));
                }
            }

            public int SelectedContactIndex
            {
                get { return _selectedContactIndex; }
                set
                {
                    _selectedContactIndex = value;
                    OnPropertyChanged(nameof(SelectedContactIndex));
                }
            }

            public ICommand CmdReplicateContact { get; set; }
            /// <summary>
            /// The list behind SelectedContactIndex; index 0 stands for no filter.
            /// </summary>
            public List<string> ContactType { get; } = new List<string>
            {
                "All", "Account", "Contact", "Lead"
            };

            public DevContactReplicatorVm()
            {
                CmdReplicateContact = new AppCmd(async () =>
                {
                    // Index 0 ("All") sends null as the contact type; any other index sends its
                    // name, for example 3 sends "Lead".
                    var contactType = SelectedContactIndex == 0 ? null : ContactType[SelectedContactIndex];
                    // The suffix falls back to "R" when none is entered.
                    await ServiceContext.Instance.ServiceInteractions.RepoFactory.GetContactRepository().Replicate(_count, Suffix ?? "R", contactType);
                });
            }
        }

        /// <summary>
        /// Test data page: generates mock objects in memory, writes them to the database, and
        /// reports each job's progress as a block of status lines.
        /// </summary>
        public class DevDataGenerator : VmBase
        {
            /// <summary>
            /// Status lines for one job; the last line is overwritten when a step finishes.
            /// </summary>
            public class Status
            {
                public ObservableCollection<string> StatusLines { get; set; } = new ObservableCollection<string>();

                /// <summary>
                /// Replaces the last line, turning a "... started" line into its "... finished"
                /// line; on an empty list the index is -1 and the assignment throws, so callers add
                /// a line first.
                /// </summary>
                public void UpdateLastStatus(string text)
                {
                    this.StatusLines[this.StatusLines.Count - 1] = text;
                }
            }

            private string _contactType;
            private int _count;
            private ObservableCollection<Source> _sourceTypes;
            private Source _selectedSource;
            private string _selectedObjectType;

            public string ContactType
            {
                get { return _contactType; }
                set
                {
                    _contactType = value;
                    OnPropertyChanged(nameof(ContactType));
                }
            }

            public int Count
            {
                get { return _count; }
                set
                {
                    _count = value;
                    OnPropertyChanged(nameof(Count));
                }
            }

            public ObservableCollection<Source> SourceTypes
            {
                get { return _sourceTypes; }
                set
                {
                    _sourceTypes = value;
                    OnPropertyChanged(nameof(SourceTypes));
                }
            }

            public Source SelectedSource
            {
                get { return _selectedSource; }
                set
                {
                    _selectedSource = value;
                    OnPropertyChanged(nameof(SelectedSource));
                }
            }

            public string SelectedObjectType
            {
                get { return _selectedObjectType; }
                set
                {
                    _selectedObjectType = value;
                    OnPropertyChanged(nameof(SelectedObjectType));
                }
            }

            private int _percentageReferenceCount;
            private int _percentageNonReferenceCount;
            /// <summary>
            /// Created on first use and then reused by every later job on this page.
            /// </summary>
            private MockDataCreator _mockCreator;

            public int PercentageReferenceCount
            {
                get { return _percentageReferenceCount; }
                set
                {
                    _percentageReferenceCount = value;
                    OnPropertyChanged(nameof(PercentageReferenceCount));
                }
            }

            public int PercentageNonReferenceCount
            {
                get { return _percentageNonReferenceCount; }
                set
                {
                    _percentageNonReferenceCount = value;
                    OnPropertyChanged(nameof(PercentageNonReferenceCount));
                }
            }

            /// <summary>
            /// The object types offered for generation; the constructor selects the first,
            /// "Contact".
            /// </summary>
            public List<string> ObjectTypes { get; } = new List<string> {"Contact", "Account", "Lead", "Opportunity"};
            /// <summary>
            /// Newest job first, since each job inserts its block at index 0.
            /// </summary>
            public ObservableCollection<Status> StatusList { get; set; } = new ObservableCollection<Status>();

            /// <summary>
            /// Defaults: one Contact object, with 100 and 66 passed as the two percentages.
            /// </summary>
            public DevDataGenerator()
            {
                SelectedObjectType = ObjectTypes?.FirstOrDefault();
                Count = 1;
                PercentageReferenceCount = 100;
                PercentageNonReferenceCount = 66;
                // SelectedSource stays null until sources are fetched, so running this first
                // throws NullReferenceException, which the catch reports in a message box.
                CmdCreateData = new AppCmd(async () =>
                {
                    try
                    {
                        int source = SelectedSource.Id;
                        await CreateAndWriteObjectsWithUpdatesAsync(SelectedObjectType, source, Count, PercentageReferenceCount, PercentageNonReferenceCount);
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("Exception - " + e.Message);
                    }
                });
                
                // Replaces the source list with the sources currently loaded and selects the
                // first; when none are available it shows a message and leaves the previous list
                // and selection.
                CmdFetchSources = new AppCmd(() =>
                {
                    var sources = ServiceContext.Instance?.SourcesProvider?.Sources;
                    if (sources?.Any() != true)
                    {
                        MessageBox.Show("No sources available");
                        return;
                    }

                    SourceTypes = new ObservableCollection<Source>();
                    foreach (var source in sources)
                    {
                        SourceTypes.Add(source);
                    }

                    SelectedSource = SourceTypes.FirstOrDefault();
                });

                // The predefined dataset runs three jobs in sequence, each adding its own status
                // block.
                CmdPredefindDataset1 = new AppCmd(CreatePredefinedData1Async);
            }

            /// <summary>
            /// Two timed steps: objects are created in memory by the mock creator and then written
            /// to the database, with each step's "started" line replaced by a "finished" line
            /// giving the elapsed time.
            /// </summary>
            private async Task  CreateAndWriteObjectsWithUpdatesAsync(string objectType, int sourceId, int count, int percentageReference,
                int percentageNonReference)
            {
                if (_mockCreator == null)
                {
                    _mockCreator = new MockDataCreator();
                }
                
                var objectStatus = new Status();
                // The block is inserted before any work starts, so its lines appear and update
                // while the job runs.
                StatusList.Insert(0, objectStatus);
                
                objectStatus.StatusLines.Add($"{objectType} - {count}");
                objectStatus.StatusLines.Add($"Source - {sourceId}");
                    
                // -- now create objects
                objectStatus.StatusLines.Add("Create started - " + DateTime.Now.ToShortTimeString());
                // Elapsed time counts from here, so it includes only creation, not the status
                // bookkeeping above.
                var timer = System.Diagnostics.Stopwatch.StartNew();

                await _mockCreator.CreateObjectsInMemory(objectType, count, sourceId, percentageReference, percentageNonReference, null);
                timer.Stop();
                
                objectStatus.UpdateLastStatus("Create finished - " + TimeSpanToString(timer.Elapsed));
                
                //-- now write the objects to db
                objectStatus.StatusLines.Add("Write started - " + DateTime.Now.ToShortTimeString());

                // Restart zeroes the stopwatch, so the write time does not include the creation
                // time.
                timer.Restart();
                await _mockCreator.WriteStoredDbEntitiesIntoDb();
                timer.Stop();

                objectStatus.UpdateLastStatus("Write finished - " + TimeSpanToString(timer.Elapsed));
            }
            
            /// <summary>
            /// async void because it is passed straight to AppCmd as an action; every failure is
            /// caught here and shown in a message box, since nothing can await this method.
            /// </summary>
            private async void CreatePredefinedData1Async()
            {
                try
                {
                    // Takes the first loaded source whose IsSalesforce() returns true; -1 stands
                    // for none found, including when the provider or its list is null.
                    int salesForceId = ServiceContext.Instance?.SourcesProvider?.Sources?.Where(x => x.IsSalesforce()).FirstOrDefault()?.Id ?? -1;

                    if (salesForceId == -1)
                    {
                        MessageBox.Show("Salesforce Source not loaded");
                        return;
                    }
                    
                    // 2000 accounts, then 6000 contacts, then 5000 merged entries; each step waits
                    // for the previous one, and an exception stops the remaining steps.
                    await CreateAndWriteObjectsWithUpdatesAsync("Account", salesForceId, 2000, 100, 66);
                
                    await CreateAndWriteObjectsWithUpdatesAsync("Contact", salesForceId, 6000, 100, 66);
                    
                    await CreateMergedAndDeviceAsync(5000);
                }
                catch (Exception e)
                {
                    MessageBox.Show("Exception - " + e.Message);
                }
            }

            /// <summary>
            /// Creates two device sources, then count merged entries through the mock creator, and
            /// writes everything it stored to the database.
            /// </summary>
            private async Task CreateMergedAndDeviceAsync(int count)
            {
                if (_mockCreator == null)
                {
                    _mockCreator = new MockDataCreator();
                }
                
                var objectStatus = new Status();
                StatusList.Insert(0, objectStatus);
                
                objectStatus.StatusLines.Add($"Creating MCs with 2 OCs each");
                // Reports the count and twice the count, for example 5000 gives "Count - 5000 +
                // 10000".
                objectStatus.StatusLines.Add($"Count - {count} + {count * 2}");

                //-- first setup the device sources
                var newDeviceSource1 = _mockCreator.CreateDeviceSource();
                objectStatus.StatusLines.Add($"Created device source {newDeviceSource1.Id}");

                var newDeviceSource2 = _mockCreator.CreateDeviceSource();
                objectStatus.StatusLines.Add($"Created device source {newDeviceSource2.Id}");
               
                // -- now create objects
                objectStatus.StatusLines.Add("Create started - " + DateTime.Now.ToShortTimeString());
                var timer = System.Diagnostics.Stopwatch.StartNew();

                // Each creation is awaited before the next starts, so the entries are made one at
                // a time.
                for (int index = 0; index < count; index++)
                {
                    await _mockCreator.CreateNewMergedContactWithOriginalContacts(newDeviceSource1.Id, newDeviceSource2.Id);
                }
                
                timer.Stop();
                
                objectStatus.UpdateLastStatus("Create finished - " + TimeSpanToString(timer.Elapsed));
                
                //-- now write the objects to db
                objectStatus.StatusLines.Add("Write started - " + DateTime.Now.ToShortTimeString());

                timer.Restart();
                await _mockCreator.WriteStoredDbEntitiesIntoDb();
                timer.Stop();

                objectStatus.UpdateLastStatus("Write finished - " + TimeSpanToString(timer.Elapsed));
            }

            /// <summary>
            /// Formats only hours, minutes and whole seconds: 1 hour 2 minutes 3.5 seconds gives
            /// "1h2m3s", and a span of 25 hours shows "1h0m0s" because the day part is dropped.
            /// </summary>
            private string TimeSpanToString(TimeSpan time)
            {
                return $"{time.Hours}h{time.Minutes}m{time.Seconds}s";
            }

            public ICommand CmdFetchSources { get; private set; }
            public ICommand CmdCreateData { get; private set; }
            public ICommand CmdPredefindDataset1 { get; private set; }
           
        } 
        
        
        
        /// <summary>
        /// Database config page: picks a source JSON file and a target file, parses the source with
        /// DbHelper.ParseDbConfig and saves the result as indented JSON.
        /// </summary>
        public class DevDbConfigVm : VmBase
        {
            private string _sourceConfigPath;
            private string _parsedConfigPath;
            private string _parsingStatus;
            
            public ICommand CmdOpenFileDialog { get; set; }
            public ICommand CmdOpenSaveDialog { get; set; }
            public ICommand CmdParse { get; set; }

            public string SourceConfigPath
            {
                get { return _sourceConfigPath; }
                set
                {
                    _sourceConfigPath = value;
                    OnPropertyChanged(nameof(SourceConfigPath));
                }
            }

            public string ParsedConfigPath
            {
                get { return _parsedConfigPath; }
                set
                {
                    _parsedConfigPath = value;
                    OnPropertyChanged(nameof(ParsedConfigPath));
                }
            }

            public string ParsingStatus
            {
                get { return _parsingStatus; }
                set
                {
                    _parsingStatus = value;
                    OnPropertyChanged(nameof(ParsingStatus));
                }
            }
            
            public DevDbConfigVm()
            {
                CmdOpenFileDialog = new AppCmd(OpenFileDialog);
                CmdOpenSaveDialog = new AppCmd(OpenSaveDialog);
                // Clears the status first, so the text left afterwards is either "Success" or the
                // message of the exception that stopped the parse or the write.
                CmdParse = new AppCmd(async () =>
                {
                    ParsingStatus = string.Empty;
                    try
                    {
                        // Null or missing paths, unreadable input and write failures all end in
                        // the catch below, where the message is shown as the status.
                        DbConfig config = DbHelper.ParseDbConfig(SourceConfigPath);
                        System.IO.File.WriteAllText(ParsedConfigPath, JsonConvert.SerializeObject(config, Formatting.Indented));
                        ParsingStatus = "Success";
                    }
                    catch (Exception e)
                    {
                        ParsingStatus = e.Message;
                    }
                });
            }

            /// <summary>
            /// Cancelling the dialog leaves SourceConfigPath unchanged; the status is cleared
            /// either way.
            /// </summary>
            private void OpenFileDialog()
            {
                ParsingStatus = string.Empty;
                var dialog = new OpenFileDialog {Filter = "JSON files (*.json)|*.json*"};
                var result = dialog.ShowDialog();
                if (result == true)
                {
                    SourceConfigPath = dialog.FileName;
                }
            }
            
            /// <summary>
            /// Same as OpenFileDialog but for the output path; the file is written only when
            /// CmdParse runs.
            /// </summary>
            private void OpenSaveDialog()
            {
                ParsingStatus = string.Empty;
                var dialog = new SaveFileDialog {Filter = "JSON files (*.json)|*.json*"};
                var result = dialog.ShowDialog();
                if (result == true)
                {
                    ParsedConfigPath = dialog.FileName;
                }
            } 
        }

        /// <summary>
        /// One row of either formula list: default-value rows use FieldName and FieldType,
        /// validation-rule rows use RuleName.
        /// </summary>
        public class DevFormulaItem : VmBase
        {
            private string _formula;
            private string _result;
            private string _errorMessage;
            private string _fieldName;
            private string _fieldType;
            private string _ruleName;

            public string Formula
            {
                get { return _formula; }
                set
                {
                    if (value == _formula)
                    {
                        return;
                    }
                    _formula = value;
                    OnPropertyChanged(nameof(Formula));
                }
            }

            public string Result
            {
                get { return _result; }
                set
                {
                    if (value == _result)
                    {
                        return;
                    }
                    _result = value;
                    OnPropertyChanged(nameof(Result));
                }
            }

            public string ErrorMessage
            {
                get { return _errorMessage; }
                set
                {
                    if (value == _errorMessage)
                    {
                        return;
                    }
                    _errorMessage = value;
                    OnPropertyChanged(nameof(ErrorMessage));
                }
            }

            public string FieldName
            {
                get { return _fieldName; }
                set
                {
                    if (value == _fieldName)
                    {
                        return;
                    }
                    _fieldName = value;
                    OnPropertyChanged(nameof(FieldName));
                }
            }

            public string FieldType
            {
                get { return _fieldType; }
                set
                {
                    if (value == _fieldType)
                    {
                        return;
                    }
                    _fieldType = value;
                    OnPropertyChanged(nameof(FieldType));
                }
            }

            public string RuleName
            {
                get { return _ruleName; }
                set
                {
                    if (value == _ruleName)
                    {
                        return;
                    }
                    _ruleName = value;
                    OnPropertyChanged(nameof(RuleName));
                }
            }
        }
        
        /// <summary>
        /// Formula page with two lists; its commands publish formula events on the bus, and the
        /// lists change when those events come back through Add.
        /// </summary>
        public class DevFormulasVm : VmBase
        {
            private ObservableCollection<DevFormulaItem> _defaultValues;
            private ObservableCollection<DevFormulaItem> _validationRules;
            private ICommand _cmdClear;
            private ICommand _cmdCycle;

            public DevFormulasVm(ServiceContext service)
            {
                DefaultValues = new ObservableCollection<DevFormulaItem>();
                ValidationRules = new ObservableCollection<DevFormulaItem>();
                
                // None of the three commands touch the lists directly; the published events reach
                // Add only through the console's handler for the FormulaError event code.
                CmdClear = new AppCmd(() => { service.EventBus.NotifyEvent(new ResetFormulaEvent()); });
                CmdCycle = new AppCmd(() => { service.EventBus.NotifyEvent(new ValidationCycleFormulaEvent()); });
                // Publishes one sample default-value event and one sample validation-rule event,
                // so each list gains one test row when both come back.
                CmdRandom = new AppCmd(() =>
                {
                    service.EventBus.NotifyEvent(new DefaultValueFormulaEvent
                    {
                        FieldName = "Test Name",
                        FieldType = "Test Type",
                        Result = "Test Result",
                        Formula = "Test Formula",
                        ErrorMessage = "Test Error Message"
                    });
                   service.EventBus.NotifyEvent(new ValidationRuleFormulaEvent
                    {
                        RuleName = "Test Name",
                        Result = "Test Result",
                        Formula = "Test Formula",
                        ErrorMessage = "Test Error Message"
                    });
                });
            }

            public ObservableCollection<DevFormulaItem> DefaultValues
            {
                get { return _defaultValues; }
                set
                {
                    if (Equals(value, _defaultValues))
                    {
                        return;
                    }
                    _defaultValues = value;
                    OnPropertyChanged(nameof(DefaultValues));
                }
            }

            public ObservableCollection<DevFormulaItem> ValidationRules
            {
                get { return _validationRules; }
                set
                {
                    if (Equals(value, _validationRules))
                    {
                        return;
                    }
                    _validationRules = value;
                    OnPropertyChanged(nameof(ValidationRules));
                }
            }
            

            public ICommand CmdClear
            {
                get { return _cmdClear; }
                set
                {
                    if (Equals(value, _cmdClear))
                    {
                        return;
                    }
                    _cmdClear = value;
                    OnPropertyChanged(nameof(CmdClear));
                }
            }

            public ICommand CmdCycle
            {
                get { return _cmdCycle; }
                set
                {
                    if (Equals(value, _cmdCycle))
                    {
                        return;
                    }
                    _cmdCycle = value;
                    OnPropertyChanged(nameof(CmdCycle));
                }
            }

            public ICommand CmdRandom { get; set; }

            /// <summary>
            /// Picks the target list by the event's runtime type; a null event or any other
            /// subclass matches no case and changes nothing.
            /// </summary>
            public void Add(FormulaEvent appEventData)
            {
                switch (appEventData)
                {
                    case DefaultValueFormulaEvent e:
                        DefaultValues.Add(new DevFormulaItem
                        {
                            Result = e.Result,
                            FieldName = e.FieldName,
                            FieldType = e.FieldType,
                            ErrorMessage = e.ErrorMessage,
                            Formula = e.Formula
                        });
                        break;
                    case ValidationRuleFormulaEvent e:
                        ValidationRules.Add(new DevFormulaItem
                        {
                            Result = e.Result,
                            RuleName = e.RuleName,
                            ErrorMessage = e.ErrorMessage,
                            Formula = e.Formula
                        });
                        break;
                    // A cycle event adds a row of dashes as a visible separator between validation
                    // cycles.
                    case ValidationCycleFormulaEvent e:
                        ValidationRules.Add(new DevFormulaItem
                        {
                            Result = "-----",
                            RuleName = "-----",
                            ErrorMessage = "-----",
                            Formula = "-----"
                        });
                        break;
                    // A reset clears both lists.
                    case ResetFormulaEvent e:
                        DefaultValues.Clear();
                        ValidationRules.Clear();
                        break;
                }
            }
        }

        /// <summary>
        /// Salesflow page: shows the current salesflow context chain, the action context chain and
        /// a growing list of evaluation results, all changed through Handle.
        /// </summary>
        public class DevSalesflowVm : VmBase
        {
            private ObservableCollection<DevSalesflowContextItem> _salesflowContextItems;
            private ObservableCollection<DevSalesflowContextItem> _actionContextItems;
            private ObservableCollection<DevEvaluationResultItem> _salesflowEvaluationResults;
            private ICommand _cmdClear;

            public DevSalesflowVm(ServiceContext serviceContext)
            {
                SalesflowContext = new ObservableCollection<DevSalesflowContextItem>();
                ActionContext = new ObservableCollection<DevSalesflowContextItem>();
                EvaluationResult = new ObservableCollection<DevEvaluationResultItem>();
                // Like the formula page, clearing publishes an event, and the lists are emptied
                // when it comes back through Handle.
                CmdClear = new AppCmd(() => { serviceContext.EventBus.NotifyEvent(new SalesflowContextClearedEvent()); });
            }
            
            public ICommand CmdClear
            {
                get { return _cmdClear; }
                set
                {
                    if (Equals(value, _cmdClear))
                    {
                        return;
                    }
                    _cmdClear = value;
                    OnPropertyChanged(nameof(CmdClear));
                }
            }

            public ObservableCollection<DevSalesflowContextItem> SalesflowContext
            {
                get { return _salesflowContextItems; }
                set
                {
                    if (Equals(value, _salesflowContextItems))
                    {
                        return;
                    }
                    _salesflowContextItems = value;
                    OnPropertyChanged(nameof(SalesflowContext));
                }
            }
            
            public ObservableCollection<DevSalesflowContextItem> ActionContext
            {
                get { return _actionContextItems; }
                set
                {
                    if (Equals(value, _actionContextItems))
                    {
                        return;
                    }
                    _actionContextItems = value;
                    OnPropertyChanged(nameof(ActionContext));
                }
            }
            
            public ObservableCollection<DevEvaluationResultItem> EvaluationResult
            {
                get { return _salesflowEvaluationResults; }
                set
                {
                    if (Equals(value, _salesflowEvaluationResults))
                    {
                        return;
                    }
                    _salesflowEvaluationResults = value;
                    OnPropertyChanged(nameof(EvaluationResult));
                }
            }

            /// <summary>
            /// Dispatches on the event's runtime type; a null event or an unknown subclass is
            /// ignored.
            /// </summary>
            public void Handle(SalesflowEvent salesflowEvent)
            {
                switch (salesflowEvent)
                {
                    // Rebuilds the list from the current context back through PreviousContext,
                    // current first; a context A whose previous is B gives rows [A, B].
                    case SalesflowContextChangedEvent e:
                        SalesflowContext.Clear();

                        var sfContext = e.CurrentSalesflowContext;
                        
                        // A null current context leaves the list empty; the return exits Handle,
                        // which is the same as the break here.
                        if (sfContext == null)
                        {
                            return;
                        }
                        
                        do
                        {
                            // ModelTypes lists ModelObjects when there are any, otherwise the
                            // model type of the single model object, giving "[  ]" when that
                            // object is null; the reference column then falls back to "[ - : - ]".
                            SalesflowContext.Add(new DevSalesflowContextItem
                            {
                                ContextType = sfContext.SalesflowMode.ToString(),
                                ModelTypes = sfContext.ModelObjects.Any() ? $"[ {String.Join(", ", sfContext.ModelObjects)} ]" : $"[ {sfContext.SalesflowModelObject?.ModelType} ]", 
                                ReferenceObject =  sfContext.SalesflowModelObject != null ? sfContext.SalesflowModelObject.ToString() : "[ - : - ]"
                            });

                            // The do-while adds the starting context before testing, and it stops
                            // at the first null PreviousContext.
                            sfContext = sfContext.PreviousContext;
                        } 
                        while (sfContext != null);
                        break;
                    // Same rebuild as above, for the action context chain.
                    case ActionContextChangedEvent e:
                        ActionContext.Clear();

                        var aContext = e.ActionContext;
                        
                        if (aContext == null)
                        {
                            return;
                        }
                        
                        do
                        {
                            ActionContext.Add(new DevSalesflowContextItem
                            {
                                ContextType = aContext.SalesflowMode.ToString(),
                                ModelTypes = aContext.ModelObjects.Any() ? $"[ {String.Join(", ", aContext.ModelObjects)} ]" : $"[ {aContext.SalesflowModelObject?.ModelType} ]", 
                                ReferenceObject =  aContext.SalesflowModelObject != null ? aContext.SalesflowModelObject.ToString() : "[ - : - ]"
                            });

                            aContext = aContext.PreviousContext;
                        } 
                        while (aContext != null);
                        break;
                    // Results accumulate one per evaluation event until a clear event arrives.
                    case SalesflowEvaluatedEvent e:
                        EvaluationResult.Add(new DevEvaluationResultItem
                        {
                            ActionName = e.ActionId,
                            Result = e.EvaluationResult ? "Match" : "Mismatch"
                        });
                        break;
                    // The full clear empties all three lists; the evaluation clear below empties
                    // only the results.
                    case SalesflowContextClearedEvent e:
                        ActionContext.Clear();
                        SalesflowContext.Clear();
                        EvaluationResult.Clear();
                        break;
                    case SalesflowEvaluationClearedEvent e:
                        EvaluationResult.Clear();
                        break;
                }
            }
        }

        /// <summary>
        /// One row of a context chain, as text for display.
        /// </summary>
        public class DevSalesflowContextItem : VmBase
        {
            private string _referenceObject;
            private string _contextType;
            private string _modelTypes;

            public string ContextType
            {
                get { return _contextType; }
                set
                {
                    if (value == _contextType)
                    {
                        return;
                    }
                    _contextType = value;
                    OnPropertyChanged(nameof(ContextType));
                }
            }

            public string ModelTypes
            {
                get { return _modelTypes; }
                set
                {
                    if (value == _modelTypes)
                    {
                        return;
                    }
                    _modelTypes = value;
                    OnPropertyChanged(nameof(ModelTypes));
                }
            }
            
            public string ReferenceObject
            {
                get { return _referenceObject; }
                set
                {
                    if (value == _referenceObject)
                    {
                        return;
                    }
                    _referenceObject = value;
                    OnPropertyChanged(nameof(ReferenceObject));
                }
            }
        }
        
        /// <summary>
        /// One evaluation row: the action id and "Match" or "Mismatch".
        /// </summary>
        public class DevEvaluationResultItem : VmBase
        {
            private string _actionName;
            private string _result;

            public string ActionName
            {
                get { return _actionName; }
                set
                {
                    if (value == _actionName)
                    {
                        return;
                    }
                    _actionName = value;
                    OnPropertyChanged(nameof(ActionName));
                }
            }

            public string Result
            {
                get { return _result; }
                set
                {
                    if (value == _result)
                    {
                        return;
                    }
                    _result = value;
                    OnPropertyChanged(nameof(Result));
                }
            }
        }
        
        /// <summary>
        /// Switches that turn off field validation and validation rules through
        /// DevDebugInfoProvider; both start false, and the provider is only written from here,
        /// never read.
        /// </summary>
        public class DevSkipValidationVm : VmBase
        {
            private readonly ServiceContext _serviceContext;
            
            private bool _isSkipFieldValidation;
            private bool _isSkipValidationRule;

            /// <summary>
            /// A change is written to the provider before the notification is raised; an equal
            /// value does neither.
            /// </summary>
            public bool IsSkipFieldValidation
            {
                get { return _isSkipFieldValidation; }
                set
                {
                    if (value == _isSkipFieldValidation)
                    {
                        return;
                    }
                    _isSkipFieldValidation = value;
                    _serviceContext.ServiceInteractions.DevDebugInfoProvider.IsSkipFieldValidation = value;
                    OnPropertyChanged(nameof(IsSkipFieldValidation));
                }
            }

            /// <summary>
            /// Same write-through as IsSkipFieldValidation, for validation rules.
            /// </summary>
            public bool IsSkipValidationRule
            {
                get { return _isSkipValidationRule; }
                set
                {
                    if (value == _isSkipValidationRule)
                    {
                        return;
                    }
                    _isSkipValidationRule = value;
                    _serviceContext.ServiceInteractions.DevDebugInfoProvider.IsSkipValidationRule = value;
                    OnPropertyChanged(nameof(IsSkipValidationRule));
                }
            }

            public DevSkipValidationVm(ServiceContext serviceContext)
            {
                _serviceContext = serviceContext;
            }
        }
    }
}
