/*
 * Abstract repository base for one record type. The constructor stores the service interactions
 * and a factory for content database contexts, and it captures the current CRM source. Subclasses
 * supply the logger and the get, list, search and sync-error queries.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Shared.Notification;

namespace Shared.Repos
{
	using NorvoRo;
	using Models;

	public abstract class CxBaseRepo<TCrux>
	{
		protected CxBaseRepo(IServiceInteractions serviceInteractions, Func<IContentDbContext> dbContextGenerator)
		{
			ServiceInteractions = serviceInteractions;
			DbContextGenerator = dbContextGenerator;
			// The current CRM source is read once here. Source has no setter, so it keeps this
			// value for the repository's lifetime.
			Source = serviceInteractions.SourcesProvider.CurrentCrmSource;
		}

		protected abstract IVelririxLogger CreateLogger();

		public Source Source { get; }

		public IServiceInteractions ServiceInteractions { get; }

		public Func<IContentDbContext> DbContextGenerator { get; }

		public abstract Task<TCrux> Get(string id);

		public abstract Task<TCrux[]> List(string division);

		public abstract Task<TCrux[]> Search(string division, string term);

		public abstract Task<SyncErrorItem[]> ListSyncErrorItems(string division);
	}
}
