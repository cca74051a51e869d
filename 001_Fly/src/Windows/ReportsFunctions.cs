/*
 * Runs one report query against several branches, collects each branch's result table, merges the
 * tables and shows the result. The first round runs behind a cancellable please-wait dialog.
 * Branches whose query failed are retried once, and if any selected branch still has no result the
 * report is abandoned with an error. Results are keyed by login name. Each batch also selects its
 * login back, so the results handler can find the right entry.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Windows.Threading;
using Privemex.Framework;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using ButtonBase = System.Windows.Controls.Primitives.ButtonBase;
using Window = System.Windows.Window;
using TextBox = System.Windows.Controls.TextBox;
using Binding = System.Windows.Data.Binding;

namespace Fly
{
	public static class ReportsFunctions
	{
		/// <summary>
		/// Holds the outcome for one branch; isSuccess stays false until a results handler receives
		/// a successful table.
		/// </summary>
		internal class reportResultsClass
		{
			internal string branchLogin;
			internal bool isSuccess;
			internal DataTable table;
		}
		public static void showReport(List<string> headers, List<BranchesClass> selectedBranches, string reportTitle, string reportSubTitle, string sql, string orderByClause = "", int SwitchValuesColumnIndex = 0, Dictionary<int, string> SwitchValuesDictionary = null)
		{
			IdeaMessage msg = new IdeaMessage();
			IdeaReport report = new IdeaReport();

			bool userCanceled = false;
			Dictionary<string, reportResultsClass> results = new Dictionary<string, reportResultsClass>();

			msg.PleasewaitShow((p) =>
			{
				int counter = 0;
				foreach (BranchesClass branch in selectedBranches)
				{
					counter++;
					reportResultsClass result = new reportResultsClass() { branchLogin = branch.LoginName, isSuccess = false };
					// The entry is added before the query runs, so a failed branch still appears
					// in the retry pass. Two branches with the same login would make Add throw.
					results.Add(branch.LoginName, result);
					// PleaseWaitUpdate returning false means the user cancelled: the loop stops,
					// and showReport returns once the dialog ends.
					if (!p.PleaseWaitUpdate(counter, TranslateExtension.Translate("loadingData") + " - " + branch.BranchName)) { userCanceled = true; return; }
					IdeaBulkSql db = new IdeaBulkSql(true, false, false, "", null);
					if (db.OpenConnection())
					{
						// Every <branchName> in the caller's SQL is replaced by this branch's
						// name, with quotes doubled.
						string sqlProcess = sql.Replace("<branchName>", (branch.BranchName ?? "").Replace("'", "''"));

						db.Get(sqlProcess);
						// This second query returns the login name, which the handler reads as
						// Gets[1] to pick the dictionary entry.
						db.Get("Select '" + (branch.LoginName ?? "").Replace("'", "''") + "'");
						db.Results += (s1, e1) =>
						{
							if (e1.Result.IsSuccessful)
							{
								result.isSuccess = true;
								result.table = e1.Result.Gets[0].Table;
								results[e1.Result.Gets[1].Table.Rows[0][0].ToString()] = result;
							}
						};
						// Passes an empty login for the current branch and the branch's own login
						// for any other.
						db.Execute(out int r1, out string r2, "", "", false, 600, false, false, ((branch.LoginName == Settings.BranchCurrent.LoginName) ? "" : branch.LoginName), "", true, false, null, false);
					}
				}
			}, (p) => { }, (p) => { userCanceled = true; }, "", true, true, selectedBranches.Count);
			if (userCanceled) return;
			List<string> faultyBranches = new List<string>();
			foreach (KeyValuePair<string,reportResultsClass> kv in results)
			{
				if(!kv.Value.isSuccess) faultyBranches.Add(kv.Key);
			}

			// The retry runs once per failed branch, outside the please-wait dialog.
			foreach(string faultyBranch in faultyBranches)
			{
				IdeaBulkSql db = new IdeaBulkSql(true, false, false, "", null);
				if (db.OpenConnection())
				{
					string branchName = "";
					var selBranch = Settings.Branches.Where((o) => { return o.LoginName.Equals(faultyBranch); });
					if (selBranch != null)
					{
						branchName = selBranch.FirstOrDefault().BranchName;
						string sqlProcess = sql.Replace("<branchName>", (branchName ?? "").Replace("'", "''"));

						db.Get(sqlProcess);
						db.Get("Select '" + faultyBranch.Replace("'", "''") + "'");
						db.Results += (s1, e1) =>
						{
							if (e1.Result.IsSuccessful)
							{
								results[e1.Result.Gets[1].Table.Rows[0][0].ToString()].isSuccess = true;
								results[e1.Result.Gets[1].Table.Rows[0][0].ToString()].table = e1.Result.Gets[0].Table;
							}
						};
						db.Execute(out int r1, out string r2, "", "", false, 0, false, false, ((faultyBranch == Settings.BranchCurrent.LoginName) ? "" : faultyBranch), "", true, false, null, false);
					}
				}
			}
			int i = 0;
			foreach(reportResultsClass r in results.Values)
			{
				if (r.isSuccess) i++;
			}
			// Every selected branch must have succeeded; a single missing result cancels the whole
			// report.
			if (i != selectedBranches.Count)
			{
				msg.MessageBox(TranslateExtension.Translate("errorLoading"));
				return;
			}

			bool dtInit = false;
			DataTable dt = null;

			if (results.Count > 0)
			{
				msg.PleasewaitShow((q) =>
				{
					foreach (KeyValuePair<string, reportResultsClass> ent in results)
					{
						// The first entry's table becomes the base and later tables are merged
						// into it. dt refers to that branch's own DataTable, so merging changes
						// it.
						if (dtInit)
						{
							if (ent.Value.table == null) continue;
							dt.Merge(ent.Value.table);
						}
						else
						{
							dtInit = true;
							dt = ent.Value.table;
						}
					}

					// orderByClause uses DataView.Sort syntax, for example "itemName DESC", and
					// ToTable returns a new table in that order.
					if (dt != null && orderByClause.Length > 0)
					{
						DataView dv = dt.DefaultView;
						dv.Sort = orderByClause;
						dt = dv.ToTable();
					}
				}, (q) => { }, null);
			}

			// Having no table at all, or a merged table with no rows, both end in the noRecords
			// message.
			if (dt == null)
			{
				msg.MessageBox(TranslateExtension.Translate("noRecords")); return;
			}
			if(dt.Rows.Count == 0)
			{
				msg.MessageBox(TranslateExtension.Translate("noRecords")); return;
			}
			report.ShowReport(headers, dt, reportTitle, reportSubTitle, true, SwitchValuesColumnIndex, SwitchValuesDictionary);
		}
	}
}
