using System;
using System.Collections.Generic;
using System.Data;

using TrackIt.Core.BOM;
using TrackIt.Core.Configuration;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;

namespace TrackIt.Core.Search
{
    /// <summary>
    /// A search to run: its name picks the definition in the settings. The results, table name to
    /// the keys of its matching rows, are found on their first read.
    /// </summary>
    public class SearchHandler
    {
        private readonly SecurityCredentials _credentials;
        private IDictionary<string, SearchResult> _results;

        public SearchHandler(SecurityCredentials credentials)
        {
            _credentials = credentials;
        }

        public string SearchName { get; set; }

        public string SearchTerms { get; set; }

        public IDictionary<string, SearchResult> Results
        {
            get
            {
                if (_results == null)
                {
                    using (Search search = SearchFactory.GetInstance(_credentials))
                    {
                        _results = search.Run(SearchName, SearchTerms);
                    }
                }
                return _results;
            }
        }
    }

    public class SearchResult
    {
        internal SearchResult()
        {
            Identifiers = new IdentifierCollection();
        }

        public IdentifierCollection Identifiers { get; private set; }
    }

    public static class SearchFactory
    {
        public static Search GetInstance(SecurityCredentials credentials)
        {
            return new Search();
        }
    }

    /// <summary>
    /// Runs search definitions. The section "Search.&lt;name&gt;" of the settings has a parameter
    /// per table, with its key column and the text columns to look in.
    /// </summary>
    public class Search : IDisposable
    {
        /// <summary>
        /// For each table of the definition, the keys of the rows with the terms in one of the
        /// text columns, ignoring case.
        /// </summary>
        public IDictionary<string, SearchResult> Run(string searchName, string searchTerms)
        {
            Dictionary<string, SearchResult> results = new Dictionary<string, SearchResult>();
            using (DataAccess.DataAccess db = DataAccessFactory.GetInstance())
            {
                foreach (ConfigurationParameter table in SettingsFile.GetSection("Search." + searchName).Parameters)
                {
                    string key = table.GetAttribute("Key").Value;
                    List<string> conditions = new List<string>();
                    foreach (string column in table.GetAttribute("Columns").Value.Split(','))
                    {
                        conditions.Add("instr(lower(" + column.Trim() + "), lower(@p0)) > 0");
                    }

                    SearchResult result = new SearchResult();
                    foreach (DataRow row in db.Query("SELECT " + key + " FROM " + table.Name + " WHERE " +
                        string.Join(" OR ", conditions), searchTerms).Rows)
                    {
                        result.Identifiers.Add(Convert.ToString(row[0]));
                    }
                    results[table.Name] = result;
                }
            }
            return results;
        }

        public void Dispose()
        {
        }
    }
}
