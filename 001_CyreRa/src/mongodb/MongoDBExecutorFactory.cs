/*
 * Picks an executor by type: the collection constant, compared ignoring case, gets the collection
 * executor, and anything else gets the run-command executor.
 */
using System;

namespace CyreRa.mongodb
{
	public class MongoDBExecutorFactory
	{
		public MongoDBExecutor getExecutor(String type)
		{
			if (type.Equals (MongoDBConstants.COLLECTION, StringComparison.CurrentCultureIgnoreCase)) {
				return new MongoDBCollectionExecutor ();
			}
			return new MongoDBRunCmdExecutor ();
		}
	}
}
