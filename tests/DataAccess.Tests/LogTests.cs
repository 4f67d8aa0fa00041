/*
 * Tests the log journal's data access against the database: entries are added, read back as views,
 * counted and deleted. SetRetention writes the journal's limit and cleanup mode to Options.xml,
 * and that file decides what AddLogMessage does once the journal is full. Dispose deletes the file
 * after each test, so no test inherits another's limit.
 */
using System;
using System.IO;
using System.Linq;
using CYLEZO.DataAccess.DataAccess;
using CYLEZO.DataAccess.Repositories;
using CYLEZO.DataAccess.Views;
using CYLEZO.GeneralUseLibrary;
using CYLEZO.Options;
using Xunit;

namespace DataAccess.Tests
{
    public class LogTests : IDisposable
    {
        /// <summary>Options.xml in the base directory sets the journal's limit and cleanup mode.</summary>
        private static void SetRetention(int maxLogRecords, int logCleanupMode)
        {
            // Only the limit and the cleanup mode are set; every other option is saved with
            // whatever a new ServerOptions holds.
            new ServerOptions { MaxLogRecords = maxLogRecords, LogCleanupMode = logCleanupMode }.SaveConfig();
        }

        public void Dispose()
        {
            // xUnit makes a new instance for each test and disposes it afterwards. File.Delete
            // does not throw when the file is already gone.
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Options.xml"));
        }

        [Fact]
        public void FullJournalDropsItsOldestEntryInMode0AndRefusesNewOnesInMode1()
        {
            // Single also checks that the new organization holds exactly the one employee it was
            // created with.
            var user = EmployeeDataAccess.GetEmployeeViewList(Db.NewOrganization(Db.NewOrganizationView("Org"), Db.NewEmployeeView("User", Db.NewRole("User")))).Single();
            LogMagazineDataAccess.AddLogMessage(user.Id, "first", null, TypeLogMessage.Info);
            var added = LogMagazineDataAccess.AddLogMessage(user.Id, "second", "details", TypeLogMessage.Warning);
            // The count includes any entries other tests left behind, so the limit below is set to
            // the real current size, which makes the journal exactly full.
            var count = LogMagazineDataAccess.LogMessagesCount();
            var oldest = LogMagazineDataAccess.GetLogMessageList().Min(l => l.Id);

            var view = LogMagazineDataAccess.GetLogMessageView(added, user.Id);
            Assert.Equal("second", view.Text);
            Assert.Equal("details", view.DetailMessage);
            Assert.Equal(TypeLogMessage.Warning, view.TypeLog);
            Assert.Equal(user.Name, view.UserName);
            // The list puts the newest entry first.
            Assert.Equal(added, LogMagazineDataAccess.GetLogMessageList().First().Id);
            Assert.True(LogMagazineDataAccess.ExistLogMessages(user.Id, TypeLogMessage.Warning));
            Assert.False(LogMagazineDataAccess.ExistLogMessages(user.Id, TypeLogMessage.Error));

            // With the limit equal to the count and mode 0, each new entry pushes out the oldest
            // one. For example, with 7 entries stored, the journal still holds 7 after "third",
            // and the id read as oldest is gone.
            SetRetention(count, 0);
            var third = LogMagazineDataAccess.AddLogMessage(user.Id, "third", null, TypeLogMessage.Info);
            Assert.True(third > added);
            Assert.Equal(count, LogMagazineDataAccess.LogMessagesCount());
            Assert.Null(LogMagazineDataAccess.GetLogMessage(oldest, user.Id));

            SetRetention(count, 1);
            // In mode 1 a full journal writes nothing and AddLogMessage returns -1.
            Assert.Equal(-1, LogMagazineDataAccess.AddLogMessage(user.Id, "refused", null, TypeLogMessage.Info));
            Assert.Equal(count, LogMagazineDataAccess.LogMessagesCount());
            Assert.DoesNotContain(LogMagazineDataAccess.GetLogMessageList(), l => l.Text == "refused");

            // A successful delete returns the deleted entry's id.
            Assert.Equal(third, LogMagazineDataAccess.DeleteLogMessage(third, user.Id));
            Assert.Null(LogMagazineDataAccess.GetLogMessageView(third, user.Id));
            // An entry that is gone already is not deleted again: 0, the failure code.
            Assert.Equal(0, LogMagazineDataAccess.DeleteLogMessage(third, user.Id));
        }

        [Fact]
        public void TextIsCutToItsColumnAndTheJournalCanBeCleared()
        {
            // A limit this high keeps retention out of the test.
            SetRetention(1000000, 2);
            // The size is the mapped length of the Text column. With a size of 255, for example,
            // 265 characters are written, Text keeps the first 255, and DetailMessage keeps all
            // 265.
            var size = NHibernateHelper.GetFieldSizeInDb(typeof(LogMagazineView), "Text");
            var text = new string('x', size + 10);

            // User id 0 stands for no employee, and the same 0 is passed when reading the entry
            // back.
            var id = LogMagazineDataAccess.AddLogMessage(0, text, text, TypeLogMessage.Error);

            var stored = LogMagazineDataAccess.GetLogMessageView(id, 0);
            Assert.Equal(text.Substring(0, size), stored.Text);
            Assert.Equal(text, stored.DetailMessage);

            // This clears every entry in the journal, including those written by other tests.
            LogMagazineDataAccess.DeleteAllLogMessages();
            Assert.Equal(0, LogMagazineDataAccess.LogMessagesCount());
        }
    }
}
