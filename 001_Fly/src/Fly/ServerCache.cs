/*
 * Wraps four server-side cache functions (build, save, get and delete), each called through a new
 * IdeaBulkSql connection with the identifier and a chain-cache flag sent as text. Each reply comes
 * back as one string, split into fields on a fixed separator; the third field holds a status of 1
 * for success or, for reads, the cached data itself. When the connection does not open or the
 * reply is empty, each method returns a neutral value (false, an empty string, or nothing), so
 * callers cannot tell these cases from a cache miss.
 */
using Privemex.Framework;
using System;
using System.Collections.Generic;

namespace Fly
{
    static class ServerCache
    {
        //sets and filles up a cache 
        internal static bool BuildServerCache(string identifier, string sqlStatement, out DateTime serverTime, int validForInSeconds = 0, bool isChainCache = false)
        {
            IdeaBulkSql bulkCache = new IdeaBulkSql();
            if (bulkCache.OpenConnection())
            {
                string result = bulkCache.ExecuteServerFunction("buildServerCache", true, new List<string>() { identifier, isChainCache.ToString(), sqlStatement, validForInSeconds.ToString() });
                if (result.Length > 0)
                {
                    // The split reply must hold at least three fields for the status in index 2 to
                    // be read.
                    var parsedResult = result.Split(new[] { "\u0001|" }, StringSplitOptions.None);
                    if (parsedResult[2].ToInt() == 1)
                    {
                        serverTime = DateTime.Parse(parsedResult[3]);
                        return true;
                    }
                }
            }
            serverTime = new DateTime(0);
            return false;
        }

        //sets data to a cache
        internal static bool SaveToServerCache(string identifier, string dataToSave, int validForInSeconds, bool isChainCache = false)
        {
            IdeaBulkSql bulkCache = new IdeaBulkSql();
            if (bulkCache.OpenConnection())
            {
                string result = bulkCache.ExecuteServerFunction("saveToServerCache", false, new List<string>() { identifier, isChainCache.ToString(), dataToSave, validForInSeconds.ToString() });
                if (result.Length > 0)
                {
                    var parsedResult = result.Split(new[] { "\u0001|" }, StringSplitOptions.None);
                    if (parsedResult[2].ToInt() == 1)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        //gets data form a cache
        internal static string GetFromServerCache(string identifier, bool isChainCache = false)
        {
            IdeaBulkSql bulkCache = new IdeaBulkSql();
            if (bulkCache.OpenConnection())
            {
                string result = bulkCache.ExecuteServerFunction("getFromServerCache", false, new List<string>() { identifier, isChainCache.ToString() });
                if (result.Length > 0)
                {
                    var parsedResult = result.Split(new[] { "\u0001|" }, StringSplitOptions.None);
                    // The third field is returned as the cached data, with no status check, so it
                    // can be empty.
                    return parsedResult[2];
                }
            }
            return "";
        }

        //delete data form cache
        internal static void DeleteFromServerCache(string identifier, bool isChainCache = false)
        {
            IdeaBulkSql bulkCache = new IdeaBulkSql();
            if (bulkCache.OpenConnection())
            {
                bulkCache.ExecuteServerFunction("deleteFromServerCache", false, new List<string>() { identifier, isChainCache.ToString() });
            }
        }
    }
}
