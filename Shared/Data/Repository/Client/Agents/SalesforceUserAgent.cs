/*
 * Implements the Salesforce user repository as a client-side agent whose operations target a
 * service URI built once in the constructor from a fixed local host, the given port and the
 * endpoint name. Most operation methods first apply cheap argument guards that return an empty
 * list or false without contacting anything. Past those guards they log a message naming the
 * operation and the URI, then throw an exception carrying that same message. Only the child table
 * list, the current-object wrapper and the stop flag hold state or produce values, and none of
 * them needs any call order beyond construction.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Shared.Data.Repository.Interfaces;
using Shared.Models.CoreModel;
using Shared.Models.Model;

namespace Shared.Data.Repository.Client.Agents {
    public class SalesforceUserAgent : ISalesforceUserRepository {
        /// <summary>
        /// Fixed set of child table names for a user record, built once in the constructor. It is
        /// held as an immutable list, so the instance handed out by GetChildTableNames cannot be
        /// changed by callers.
        /// </summary>
        private readonly ImmutableList<string>   ChildTableNames;
        
        private       string ServiceUri { get; }
        
        private IVelririxLogger Logger { get; }
        
        private const string ServiceUriStem = "https://127.0.0.1";
        private const string EndpointName = "salesforceuser";

        /// <summary>
        /// Volatile, so a write from StopAllTasks on one thread is seen by reads on other threads
        /// without locking. Protected, so derived agents can read it.
        /// </summary>
        protected volatile bool isStop;
  
        /// <summary>
        /// The port defaults to 3900 and is used only to build ServiceUri. Both ServiceUri and the
        /// logger must exist before the first log line, which is why they are set first.
        /// </summary>
        public SalesforceUserAgent( IVelririxLogFactory logFactory, int port = 3900 ) {
    
            this.ChildTableNames = new List<string> {"addresses", "emails", "fields", "phones", "relationships"}.ToImmutableList();
            this.ServiceUri   = string.Format( "{0}:{1}/{2}", ServiceUriStem, port, EndpointName );
    
            this.Logger = logFactory.Create( this );
            this.Logger.Info( "N-Tier Client SalesforceUser Agent using request target = [" + ServiceUri + "]..." );
  
        }

        /// <summary>
        /// Only raises the stop flag and logs. It does not itself cancel or wait for any running
        /// task.
        /// </summary>
        public void StopAllTasks() {
            this.isStop = true;
            this.Logger.Info( "Stop all db tasks" );
        }

        /// <summary>
        /// A null or empty record id is rejected here with an error log and a false result, before
        /// any request message is built.
        /// </summary>
        public async Task<bool> Create<T>( T amo ) where T : IModelObject {
            if( string.IsNullOrEmpty( amo.GetRecordId() ) ) {
                this.Logger.Error( "RecordId is empty, and cannot be!" );
                return false;
            }
            string M = "[NotImplementedException] Sending Create(" + amo.GetRecordId() + ") request to " + this.ServiceUri;
            this.Logger.Info( M );
            // Because the method is async, this exception is stored in the returned task and
            // surfaces when the caller awaits it, not at the call itself. The same holds for the
            // other async members below.
            throw new NotImplementedException( M );
        }

        public async Task<bool> Delete<T>( T amo ) where T : IModelObject {
            string M = "[NotImplementedException] Sending Delete(" + amo.GetRecordId() + ") request to " + this.ServiceUri;
            this.Logger.Info( M );
            throw new NotImplementedException( M );
        }

        public async Task<IList<T>> GetAll<T>() where T : IModelObject {
            string M = "[NotImplementedException] Sending GetAll() request to " + this.ServiceUri;
            this.Logger.Info( M );
            throw new NotImplementedException( M );
        }

        public async Task<IList<T>> GetAll<T>( string whereClause,
                                               IList<string> bindVars,
                                               bool findHidden,
                                               string sortClause,
                                               int limit ) where T : IModelObject {
            // A negative limit short-circuits to an empty list without logging. Zero is not caught
            // here, so limit -1 returns an empty list while limit 0 goes on to the log step.
            if( 0 > limit ){
                return new List<T>();
            }
            string M = "[NotImplementedException] Sending GetAll() request to " + this.ServiceUri;
            this.Logger.Info( M );
            throw new NotImplementedException( M );
        }

        public async Task<IList<T>> GetAllNonHidden<T>( string whereClause,
                                                        IList<string> bindVars,
                                                        string sortClause,
                                                        int limit ) where T : IModelObject {
            // Same negative-limit guard as the five-argument GetAll: only values below zero return
            // early.
            if( 0 > limit ){
                return new List<T>();
            }
            string M = "[NotImplementedException] Sending GetAllNonHidden(...) request to " + this.ServiceUri;
            this.Logger.Info( M );
            throw new NotImplementedException( M );
        }

        public async Task<T> GetByRecordId<T>( string recordId ) where T : IModelObject {
            string M = "[NotImplementedException] Sending GetByRecordId() request to " + this.ServiceUri;
            this.Logger.Info( M );
            throw new NotImplementedException( M );
        }

        public async Task<T> GetByRecordId<T>( string recordId,
                                               bool   findHidden,
                                               bool   skipMarkAsVisited ) where T : IModelObject {
            string M = "[NotImplementedException] Sending GetByRecordId() request to " + this.ServiceUri;
            this.Logger.Info( M );
            throw new NotImplementedException( M );
        }

        /// <summary>
        /// Task.Run hands back the same immutable list instance from a thread-pool thread. The
        /// method is virtual, so a derived agent can supply a different set of child tables.
        /// </summary>
        public virtual Task<ImmutableList<string>> GetChildTableNames() {
            return Task.Run( () => ChildTableNames );
        }

        public async Task<T> GetLatestRecordInDb<T>( bool skipMarkAsVisited ) where T : IModelObject {
            string M = "[NotImplementedException] Sending GetLatestRecordInDb() request to " + this.ServiceUri;
            this.Logger.Info( M );
            throw new NotImplementedException( M );
        }

        public async Task<IList<T>> GetMultiple<T>( IList<string> recordList ) where T : IModelObject {
            // Null and empty id lists both return an empty list rather than null, and nothing is
            // logged in either case.
            if( null == recordList || !recordList.Any() ){
                return new List<T>();
            }
            string M = "[NotImplementedException] Sending GetMultiple() request to " + this.ServiceUri;
            this.Logger.Info( M );
            throw new NotImplementedException( M );
        }

        public async Task<IList<T>> GetRecentRecordsNonHidden<T>( string whereClause,
                                                                  IList<string> bindVars,
                                                                  int limit ) where T : IModelObject {
            // Negative limits return an empty list; zero and above fall through to the logging
            // step.
            if( 0 > limit ){
                return new List<T>();
            }
            string M = "[NotImplementedException] Sending GetRecentRecordsNonHidden() request to " + this.ServiceUri;
            this.Logger.Info( M );
            throw new NotImplementedException( M );
        }

        public async Task<IList<T>> GetRecordsToSyncFullyLoaded<T>( int limit ) where T : IModelObject {
            // Same guard as the other limit-taking methods: limit -5 yields an empty list, limit 0
            // does not.
            if( 0 > limit ){
                return new List<T>();
            }
            string M = "[NotImplementedException] Sending GetRecordsToSyncFullyLoaded() request to " + this.ServiceUri;
            this.Logger.Info( M );
            throw new NotImplementedException( M );
        }

        public async Task<SearchIndexDetails> GetSearchIndexDetails() {
            string M = "[NotImplementedException] Sending GetSearchIndexDetails() request to " + this.ServiceUri;
            this.Logger.Info( M );
            throw new NotImplementedException( M );
        }

        public async Task<bool> MergeToDb<T>( IList<T> amo ) where T : IModelObject {
            string M = "[NotImplementedException] Sending MergeToDb() request to " + this.ServiceUri;
            this.Logger.Info( M );
            throw new NotImplementedException( M );
        }

        public async Task<IList<T>> Search<T>( string term, IList<string> subtypes, string whereClause, IList<string> bindVars ) where T : IModelObject {
            string M = "[NotImplementedException] Sending Search() request to " + this.ServiceUri;
            this.Logger.Info( M );
            throw new NotImplementedException( M );
        }

        public async Task<bool> Update<T>( T amo ) where T : IModelObject {
            string M = "[NotImplementedException] Sending UpdateSalesforceUser() request to " + this.ServiceUri;
            this.Logger.Info( M );
            throw new NotImplementedException( M );
        }

        public async Task UpdateRecordsAsSynced( Dictionary<string, long> recordIdToLocalModifiedDateMap ) {
            string M = "[NotImplementedException] Sending UpdateRecordsAsSynced() request to " + this.ServiceUri;
            this.Logger.Info( M );
            throw new NotImplementedException( M );
        }

        public Task<AbstractModelObject> GetCurrentObject() {
            // Blocks a thread-pool thread on GetCurrentUser through Result. Any exception from
            // that task is wrapped in an AggregateException, which then faults the task returned
            // here.
            return Task.Run<AbstractModelObject>( () => GetCurrentUser().Result );
        }

        public async Task<SalesforceUser> GetCurrentUser() {
            string M = "[NotImplementedException] Sending GetCurrentSalesforceUser() request to " + this.ServiceUri;
            this.Logger.Info( M );
            throw new NotImplementedException( M );
        }

        public async Task<IList<Email>> GetEmailsByRecordId( string userId ) {
            string M = "[NotImplementedException] Sending GetEmailsByRecordId(" + userId + ") request to " + this.ServiceUri;
            this.Logger.Info( M );
            throw new NotImplementedException( M );
        }

        public async Task<IList<SalesforceUserField>> GetFieldsByRecordId( string id ) {
            string M = "[NotImplementedException] Sending GetFieldsByRecordId(" + id + ") request to " + this.ServiceUri;
            this.Logger.Info( M );
            throw new NotImplementedException( M );
        }

        public async Task<IList<Phone>> GetPhonesByRecordId( string userId ) {
            string M = "[NotImplementedException] Sending GetPhonesByRecordId(" + userId + ") request to " + this.ServiceUri;
            this.Logger.Info( M );
            throw new NotImplementedException( M );
        }

        public async Task<IList<SalesforceUser>> SearchUsers( string term ) {
            string M = "[NotImplementedException] Sending SearchSalesforceUsers(" + term + ") request to " + this.ServiceUri;
            this.Logger.Info( M );
            throw new NotImplementedException( M );
        }

        /// <summary>
        /// Not async, so the exception is thrown directly at the call instead of through a returned
        /// task. No message is logged first.
        /// </summary>
        public Task<string> GetProfileName( string profileId ) {
            throw new NotImplementedException();
        }

    }
}
