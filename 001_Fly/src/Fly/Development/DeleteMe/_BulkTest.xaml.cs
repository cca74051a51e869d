/*
 * A WPF MDI child window whose buttons run SQL through IdeaBulkSql on thread-pool threads and
 * report the outcome in StatusList or message boxes. Each handler follows the same order:
 * construct an IdeaBulkSql, call OpenConnection, queue SQL with Exec, attach a Results handler,
 * then call Execute. Results handlers run off the UI thread, so every control access goes through
 * Engines.InvokeIfRequired with the window's Dispatcher. The T1 and T2 handlers repeatedly rename
 * database customer 1, mirror each rename onto cached customer 2 and broadcast that customer as
 * JSON through IdeaSettings.Connection.Announce.
 */
using Privemex.Framework;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Fly
{
	public partial class _BulkTest : IdeaMdiChild
	{
		public _BulkTest() { InitializeComponent(); }
		
		private async void WriteLongButton_Click(object sender, RoutedEventArgs e)
		{
			await Task.Run(() =>
			{
				// The index stays -1 until the UI thread adds the placeholder row; the Results
				// handler later writes StatusList.Items[i], replacing that same row with the
				// "done" text.
				var i = -1;
				Engines.InvokeIfRequired(Dispatcher, () => { i = StatusList.Items.Add("Long write --> "); });
			
				var conn = new IdeaBulkSql(true, true, true);
				if (conn.OpenConnection())
				{
					// The server holds this statement for 30 seconds before returning; Execute
					// gets 31 here, as the short variant pairs a 5-second delay with 6.
					conn.Exec("WAITFOR DELAY '00:00:30'");
					var lastErrorMessage = "";
					// Failure only records the message, leaving the row at "Long write --> ";
					// success rewrites the row and shows no message box.
					conn.Results += (s1, e1) =>
					{
						if (!e1.Result.IsSuccessful)
						{
							lastErrorMessage = e1.Result.LastErrorMessage;
							return;
						}
						Engines.InvokeIfRequired(Dispatcher, () => { StatusList.Items[i] = "Long write --> done"; });
					};
					conn.Execute(31);

					// An empty lastErrorMessage means no failing result reached the handler, so
					// the message box appears only when one did.
					if (lastErrorMessage.Length > 0)
						Engines.InvokeIfRequired(Dispatcher, () => MessageBox.Show($"ErrorInLong: {lastErrorMessage}"));
				}
			});
		}
		private async void WriteShortButton_Click(object sender, RoutedEventArgs e)
		{
			await Task.Run(() =>
			{
				var i = -1;
				Engines.InvokeIfRequired(Dispatcher, () => { i = StatusList.Items.Add("Short write --> "); });

				var conn = new IdeaBulkSql(true, true, true);
				if (conn.OpenConnection())
				{
					conn.Exec("WAITFOR DELAY '00:00:05'");
					var lastErrorMessage = "";
					conn.Results += (s1, e1) =>
					{
						if (!e1.Result.IsSuccessful)
						{
							lastErrorMessage = e1.Result.LastErrorMessage;
							return;
						}
						Engines.InvokeIfRequired(Dispatcher, () => { StatusList.Items[i] = "Short write --> done"; });
					};
					conn.Execute(6);

					if (lastErrorMessage.Length > 0)
						Engines.InvokeIfRequired(Dispatcher, () => MessageBox.Show($"ErrorInShort: {lastErrorMessage}"));
				}
			});
		}
		private async void TransactionOutButton_Click(object sender, RoutedEventArgs e)
		{
			// Each iteration awaits its Task.Run, so the 100 updates of item 99 start one after
			// another rather than in parallel.
			for (var i = 0; i < 100; i++)
			{
				await Task.Run(() =>
				{
					var conn = new IdeaBulkSql(true, true, true);
					if (conn.OpenConnection())
					{
						conn.Exec("UPDATE Items SET Name='ABIMOL EXTRA 20T' WHERE ID=99");
						var lastErrorMessage = "";
						conn.Results += (s1, e1) =>
						{
							if (!e1.Result.IsSuccessful)
							{
								lastErrorMessage = e1.Result.LastErrorMessage;
								return;
							}
							Engines.InvokeIfRequired(Dispatcher, () =>
							{
								// Each success appends a new row and scrolls it into view, so the
								// list shows progress as iterations complete.
								var idx = StatusList.Items.Add($"Out transaction done => {i}");
								StatusList.ScrollIntoView(idx);
							});

						};
						conn.Execute(async:true);

						if (lastErrorMessage.Length > 0)
							Engines.InvokeIfRequired(Dispatcher, () => MessageBox.Show($"ErrorInShort: {lastErrorMessage}"));
						
					}
				});				
			}
		}
		private async void T1_Click(object sender, RoutedEventArgs e)
		{
			// The button stays disabled for the whole run and is re-enabled only in the final UI
			// callback.
			TransactionsA.IsEnabled = false;
			
			// errCount, x and lastErrorMessage are changed by the Results handlers and read for
			// the summary message box at the end.
			var errCount = 0;
			var x = 0;
			var s = "";
			var lastErrorMessage = "";
			await Task.Run(() =>
			{
				// The single connection labelled "RenameItem1" is reused for all 80 iterations,
				// each reopening it and queuing one statement.
				var conn = new IdeaBulkSql(true, true, true, "RenameItem1");
				for (var n = 0; n < 80; n++)
				{
					if (conn.OpenConnection())
					{
						// Iteration n appends "-n" to customer 1's name, for example n = 3 turns
						// "UN" into "UN-3", so after 80 successes the suffixes run -0 to -79.
						conn.Exec($"Update Customers Set Name=Name+'-{n}' Where ID=1");
						
						conn.Results += (s1, e1) =>
						{
							if (!e1.Result.IsSuccessful)
							{
								errCount++;
								lastErrorMessage = e1.Result.LastErrorMessage;
								return;
							}

							x++;

							// After a successful update the same suffix is added to cached
							// customer 2, which is then updated or added and announced as an
							// Insert with the "custm" prefix.
							if (Customers.TryGetCustomer(2, out var c))
							{
								c.Name += $"-{n}";
								if (Customers.Exists(c.Id)) //if exists
									Customers.Update(c); //then update
								else 
									Customers.Add(c); //else add


								//Announce MyChangedCustomerExists
								//	it will also update the customer in Customers of active terminal through Announcement
								var json = JsonConvert.SerializeObject(c);
								IdeaSettings.Connection.Announce(AnnouncementsEnum.Insert, "custm" + json);
							}
						};
						conn.Execute();
					}					
				}

				// The reset connection sets the database name back to 'UN'; its handler does not
				// check IsSuccessful, so the cache is renamed to "UN" whatever the result.
				conn = new IdeaBulkSql(true, true, true, "renameToUN1");
				if (conn.OpenConnection())
				{
					conn.Exec("Update Customers Set Name='UN' Where ID=1");
					conn.Results += (s1, e1) =>
					{
						if (Customers.TryGetCustomer(2, out var c))
						{
							c.Name = "UN";
							if (Customers.Exists(c.Id)) //if exists
								Customers.Update(c); //then update
							else 
								Customers.Add(c); //else add


							//Announce MyChangedCustomerExists
							//	it will also update the customer in Customers of active terminal through Announcement
							var json = JsonConvert.SerializeObject(c);
							IdeaSettings.Connection.Announce(AnnouncementsEnum.Insert, "custm" + json);
						}
					};
					conn.Execute();
				}

				// The summary reports x successes and errCount failures across the 80 renames.
				Engines.InvokeIfRequired(Dispatcher, () =>
				{
					TransactionsA.IsEnabled = true;
					MessageBox.Show($"T1\n==\nSuccess: {x}\nerrCount: {errCount}\nLastError: {lastErrorMessage}\n\n{s}");
				});
			});
		}
		/// <summary>
		/// Follows T1_Click step for step but uses TransactionsB, the "RenameItem2" label and a
		/// "T2" summary, while keeping the "renameToUN1" label for its reset.
		/// </summary>
		private async void T2_Click(object sender, RoutedEventArgs e)
		{
			TransactionsB.IsEnabled = false;

			var errCount = 0;
			var x= 0;
			var s = "";
			var lastErrorMessage = "";
			await Task.Run(() =>
			{
				var conn = new IdeaBulkSql(true, true, true, "RenameItem2");
				for (var n = 0; n < 80; n++)
				{
					if (conn.OpenConnection())
					{
						conn.Exec($"Update Customers Set Name=Name+'-{n}' Where ID=1");
						
						conn.Results += (s1, e1) =>
						{
							if (!e1.Result.IsSuccessful)
							{
								errCount++;
								lastErrorMessage = e1.Result.LastErrorMessage;
								return;
							}

							x++;

							if (Customers.TryGetCustomer(2, out var c))
							{
								c.Name += $"-{n}";
								if (Customers.Exists(c.Id)) //if exists
									Customers.Update(c); //then update
								else 
									Customers.Add(c); //else add


								//Announce MyChangedCustomerExists
								//	it will also update the customer in Customers of active terminal through Announcement
								var json = JsonConvert.SerializeObject(c);
								IdeaSettings.Connection.Announce(AnnouncementsEnum.Insert, "custm" + json);
							}
						};
						conn.Execute();
					}					
				}

				conn = new IdeaBulkSql(true, true, true, "renameToUN1");
				if (conn.OpenConnection())
				{
					conn.Exec("Update Customers Set Name='UN' Where ID=1");
					conn.Results += (s1, e1) =>
					{
						if (Customers.TryGetCustomer(2, out var c))
						{
							c.Name = "UN";
							if (Customers.Exists(c.Id)) //if exists
								Customers.Update(c); //then update
							else 
								Customers.Add(c); //else add


							//Announce MyChangedCustomerExists
							//	it will also update the customer in Customers of active terminal through Announcement
							var json = JsonConvert.SerializeObject(c);
							IdeaSettings.Connection.Announce(AnnouncementsEnum.Insert, "custm" + json);
						}
					};
					conn.Execute();
				}

				Engines.InvokeIfRequired(Dispatcher, () =>
				{
					TransactionsB.IsEnabled = true;
					MessageBox.Show($"T2\n==\nSuccess: {x}\nerrCount: {errCount}\nLastError: {lastErrorMessage}\n\n{s}");
				});
			});
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e) { Close(); }

		private async void OutManyButton_Click(object sender, RoutedEventArgs e)
		{
			//Db-Connection close did not take place in time
			await Task.Run(() =>
			{
				// The 1000 inner tasks are started but not awaited, so they run concurrently and
				// the outer task finishes once all are queued.
				for (var i = 0; i < 1000; i++)
				{
					Task.Run(() =>
					{
						// Each task opens its own TCP client to the master data source address on
						// port 4004, with the configured connection timeout.
						var conn = new IdeaTcpClient(PingEveryInSeconds: 0, null, true);
						if (conn.Connect(IdeaSettings.MasterDataSource.BarracudaAddress, 4004, out _,	IdeaSettings.MasterDataSource.BarracudaConnectionTimeout))
						{
							// The IdeaBulkSql is built over the already connected TCP client
							// rather than opening its own connection.
							var bulk = new IdeaBulkSql(false, false, false, null, conn);
							if (bulk.OpenConnection())
							{
								bulk.Exec("Select top 1 * from Shifts Order By ID Desc");
								bulk.Results += (s1, e1) =>
								{
									// The TCP client is disconnected as soon as a result arrives,
									// whether or not the query succeeded.
									conn.Disconnect();
								};
								bulk.Execute(async:true);
							}
						}
					});
				}
			});
		}
	}
}
