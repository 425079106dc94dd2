/*
 * Drives SalaryTask rows and FilePersistence state files directly, with no web server. Each test
 * creates its own Logon with a random name, so ListByLogon returns only that test's tasks. Tasks
 * are created with Create, and every state change is made on a fresh copy loaded with Get.
 * FilePersistence.PersistencePath is static: Init sets it and every instance uses it. A save can
 * finish after Save returns, so tests poll for the file before reading it.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.ApplicationBlocks.UIProcess;
using Salary.Common.Context;
using Salary.Common.Time;
using Salary.Login;
using Salary.UIP;
using Xunit;

namespace Salary.Tests
{
	/// <summary>
	/// SalaryTask rows in the Task table and FilePersistence state files, in-process.
	/// </summary>
	public class TaskTests
	{
		public TaskTests()
		{
			TestEnv.Init();
		}

		private static Context NewContext(out Logon logon)
		{
			// Twelve hex digits of a Guid make the login name unique to this test.
			logon = new Logon("uip" + Guid.NewGuid().ToString("N").Substring(0, 12), "任务测试");
			return new LogonContext(logon, false);
		}

		private static Guid Start(Context context, string name)
		{
			Guid id = Guid.NewGuid();
			// Create inserts the Task row under the id chosen here, so the test knows the id
			// before any listing.
			new SalaryTask(name, context, null).Create(id);
			return id;
		}

		private static SalaryTask Load(Context context, Guid id)
		{
			// The name is left empty because Get fills TaskName from the row (checked below); Get
			// returns false for an id with no row.
			SalaryTask task = new SalaryTask("", context, null);
			Assert.True(task.Get(id));
			return task;
		}

		private static Guid[] Ids(SalaryTask[] tasks)
		{
			// TaskIdString is parsed back into a Guid and the ids are sorted, so comparisons do
			// not depend on list order.
			return tasks.Select(t => new Guid(t.TaskIdString)).OrderBy(g => g).ToArray();
		}

		private static Guid[] Sorted(params Guid[] ids)
		{
			return ids.OrderBy(g => g).ToArray();
		}

		[Fact]
		public void TasksAreListedByStateAndOnlyActiveOrSuspendedAreUnfinished()
		{
			Logon logon;
			Context context = NewContext(out logon);
			Guid active = Start(context, "SalaryExample");
			Guid suspended = Start(context, "SalaryExample");
			Guid failed = Start(context, "SalaryExample");
			Guid stopped = Start(context, "SalaryExample");
			// Each state change is made on a freshly loaded task.
			Load(context, suspended).Suspend();
			Load(context, failed).Fail();
			Load(context, stopped).Stop();

			SalaryTask first = Load(context, active);
			Assert.Equal("SalaryExample", first.TaskName);
			// MaxDate marks a suspend or end time that has not been set.
			Assert.Equal(TimeController.MaxDate(), first.SuspendDate);
			Assert.Equal(TimeController.MaxDate(), first.EndDate);
			Assert.NotEqual(TimeController.MaxDate(), Load(context, suspended).SuspendDate);
			Assert.NotEqual(TimeController.MaxDate(), Load(context, stopped).EndDate);

			Assert.Equal(Sorted(active, suspended, failed, stopped), Ids(SalaryTask.ListByLogon(logon)));
			// Failed and stopped tasks are left out of the unfinished list.
			Assert.Equal(Sorted(active, suspended), Ids(SalaryTask.ListNotFinishedByLogon(logon)));
			Assert.Equal(Sorted(suspended), Ids(SalaryTask.ListByLogon(logon, SalaryTask.TaskState.Suspended)));
			Assert.Equal(Sorted(failed), Ids(SalaryTask.ListByLogon(logon, SalaryTask.TaskState.Faild)));
			Assert.Equal(Sorted(stopped), Ids(SalaryTask.ListByLogon(logon, SalaryTask.TaskState.Stoped)));

			// a suspended task made active again is unfinished and has no suspend time
			Load(context, suspended).Active();
			Assert.Equal(TimeController.MaxDate(), Load(context, suspended).SuspendDate);
			// The re-activated task is listed under Active together with the one that was never
			// suspended.
			Assert.Equal(Sorted(active, suspended), Ids(SalaryTask.ListByLogon(logon, SalaryTask.TaskState.Active)));
			Assert.False(new SalaryTask("", context, null).Get(Guid.NewGuid()));
			context.Close();
		}

		[Fact]
		public void ClearTaskRemovesOldRowsAndTheirStateFiles()
		{
			Logon logon;
			Context context = NewContext(out logon);
			FilePersistence persistence = new FilePersistence();
			// The "path" setting sets the folder name that is stored in the static
			// PersistencePath.
			persistence.Init(new NameValueCollection { { "path", "UIP Test" } });
			Guid old = Guid.NewGuid();
			// The row is inserted directly with a 2001 start time, so it is older than the cutoff
			// passed to ClearTask.
			context.ExecuteNonQuery("insert into Task (task_id,logon,task_argument,task_name,task_bgn) values (@0,@1,'','SalaryExample','2001-01-01 00:00:00')",
				old.ToString(), logon.LoginName);
			Guid recent = Start(context, "SalaryExample");
			Directory.CreateDirectory(FilePersistence.PersistencePath);
			File.WriteAllText(FilePersistence.PersistencePath + old, "state");
			File.WriteAllText(FilePersistence.PersistencePath + recent, "state");

			// Rows that began before 2001-01-02 are deleted along with their state files; the task
			// started just now is kept.
			SalaryTask.ClearTask(new DateTime(2001, 1, 2), context);

			Assert.Equal(new[] { recent }, Ids(SalaryTask.ListByLogon(logon)));
			Assert.False(File.Exists(FilePersistence.PersistencePath + old));
			Assert.True(File.Exists(FilePersistence.PersistencePath + recent));
			// Remove deletes the state file named by the task id.
			persistence.Remove(recent);
			Assert.False(File.Exists(FilePersistence.PersistencePath + recent));
			context.Close();
		}

		[Fact]
		public void SavedStateLoadsBackWithItsBagAndNewExecuteInfo()
		{
			FilePersistence persistence = new FilePersistence();
			persistence.Init(new NameValueCollection());
			// With no settings, the default folder is used, and the path ends with a backslash.
			Assert.EndsWith("UIP StatePersistence\\", FilePersistence.PersistencePath);
			Guid id = Guid.NewGuid();
			SalaryState state = new SalaryState(id, "SalaryExample", "run", "next", persistence);
			state["month"] = "202401";
			// A NameValueCollection stored in the state comes back as a NameValueCollection after
			// loading.
			state["TaskArgumentsHolder"] = new NameValueCollection { { "workingtime", "202401" } };
			state.Save();
			// a newer state of the same task saved while the first save still runs is the one kept
			SalaryState newer = new SalaryState(id, "SalaryExample", "run", "next", new FilePersistence());
			newer["month"] = "202402";
			newer["TaskArgumentsHolder"] = state["TaskArgumentsHolder"];
			newer.Save();
			string file = FilePersistence.PersistencePath + id;
			// Waits up to 100 × 50 ms = 5 s for the file, then 200 ms more so that the later save
			// can finish.
			for (int i = 0; i < 100 && !File.Exists(file); i++)
				Thread.Sleep(50);
			Thread.Sleep(200);

			// Loading through the first instance works because the path is static.
			SalaryState loaded = (SalaryState)persistence.Load(id);
			Assert.Equal(id, loaded.TaskId);
			Assert.Equal("SalaryExample", loaded.NavigationGraph);
			Assert.Equal("run", loaded.CurrentNode);
			Assert.Equal("202402", loaded["month"]);
			Assert.Equal("202401", ((NameValueCollection)loaded["TaskArgumentsHolder"])["workingtime"]);
			// A loaded state has execute info but no runtime info.
			Assert.NotNull(loaded.GetExecuteInfo());
			Assert.Null(loaded.GetRuntimeInfo(null));

			persistence.Remove(id);
			Assert.False(File.Exists(file));
			// Once the file is removed, Load throws an IOException or a subclass.
			Assert.ThrowsAny<IOException>(() => persistence.Load(id));

			// a save that cannot write (a folder stands at its file's place) leaves later saves of the task writing
			Guid blockedId = Guid.NewGuid();
			string blockedFile = FilePersistence.PersistencePath + blockedId;
			// A folder at the file's path makes the first save fail; the second save after the
			// folder is removed must still write.
			Directory.CreateDirectory(blockedFile);
			SalaryState blocked = new SalaryState(blockedId, "SalaryExample", "run", "next", new FilePersistence());
			blocked.Save();
			Thread.Sleep(300);
			Directory.Delete(blockedFile);
			blocked.Save();
			// Waits up to 40 × 50 ms = 2 s for the second save to write the file.
			for (int i = 0; i < 40 && !File.Exists(blockedFile); i++)
				Thread.Sleep(50);
			Assert.True(File.Exists(blockedFile));
			persistence.Remove(blockedId);
		}
	}
}
