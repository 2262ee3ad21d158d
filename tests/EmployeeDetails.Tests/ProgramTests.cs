using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using SqlServer;
using Xunit;

namespace EmployeeDetails.Tests
{
    /// <summary>
    /// Runs the program through its own entry point, typing at a redirected Console, against a
    /// fresh SQL Server stand-in loaded with src/Training_DB.sql. Console is shared, so every test
    /// stays in this one collection.
    /// </summary>
    [Collection("Console")]
    public class ProgramTests
    {
        /// <summary>
        /// The expected text pins the exact tabs: each row field but the Eid is followed by two
        /// tabs, while the header has one after some titles; End is what the program prints after
        /// the last row.
        /// </summary>
        const string Header = "Eid\tFirst Name\tLast Name\tAge\t\tSalary\t\tDepartment\tDate Of Joining\n";
        /// <summary>
        /// Each insert script answers in column order (id, first name, last name, age, salary,
        /// department, date of joining) and ends with yes, so the menu comes back for the next
        /// command.
        /// </summary>
        const string InsertAnn = "insert\n1\nAnn\nLee\n30\n5000\nHR\n2020-01-15\nyes\n";
        const string InsertBob = "insert\n2\nBob\nKim\n40\n6000\nIT\n2021-03-01\nyes\n";
        const string AnnRow = "1\tAnn\t\tLee\t\t30\t\t5000\t\tHR\t\t2020-01-15\n";
        const string BobRow = "2\tBob\t\tKim\t\t40\t\t6000\t\tIT\t\t2021-03-01\n";
        const string End = "====";

        static string Run(string input, bool serverUp = true)
        {
            int port;
            if (serverUp)
                port = new SqlServerStandIn(Path.Combine(AppContext.BaseDirectory, "Training_DB.sql")).Start(0);
            else
            {
                // A port that was free a moment ago and that nothing listens on now.
                var closed = new TcpListener(IPAddress.Loopback, 0);
                closed.Start();
                port = ((IPEndPoint)closed.LocalEndpoint).Port;
                closed.Stop();
            }
            // The short connect timeout keeps the unreachable-server case quick.
            Environment.SetEnvironmentVariable("TRAINING_DB_CONNECTION", "data source=127.0.0.1," + port + ";initial catalog=Training_DB;connect timeout=3");
            var output = new StringWriter();
            Console.SetIn(new StringReader(input));
            Console.SetOut(output);
            // Every script ends on an answer other than yes, which ends the menu loop so this call
            // returns.
            typeof(Employee).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
            return output.ToString();
        }

        /// <summary>
        /// Escape makes the text literal, so newlines and dots match as written; matches are
        /// counted without overlap.
        /// </summary>
        static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

        [Fact]
        public void MenuSkipsUnknownWordsRepeatsOnYesInAnyCaseAndEndsOnAnythingElse()
        {
            // Trace: nothing is not a command, so the repeat question comes next; YES brings the
            // menu back; foo is passed over the same way; maybe ends the run, giving two menus,
            // two questions and no Enter prompt.
            string output = Run("nothing\nYES\nfoo\nmaybe\n");
            Assert.Equal(2, Count(output, "-> Insert\n-> Update\n-> Delete\n-> Search"));
            Assert.Equal(2, Count(output, "Do you want to repeat this program..."));
            Assert.DoesNotContain("Enter", output);
        }

        [Fact]
        public void InsertAddsTheRowAndARepeatedIdIsRefusedWhileTheMenuGoesOn()
        {
            // The second insert reuses id 1 as Amy, so the key constraint rejects it; the search
            // afterwards still shows Ann, proving the first row stayed.
            string output = Run(InsertAnn + InsertAnn.Replace("Ann", "Amy") + "search\nsingle\n1\nno\n");
            Assert.Equal(1, Count(output, "1 Employee Detail Inserted..."));
            Assert.Contains("constraint", output);
            Assert.Contains(Header + AnnRow + End, output);
        }

        [Fact]
        public void UpdateChangesTheRowWithThatId()
        {
            string output = Run(InsertAnn + "update\n1\nAnn\nLee\n31\n5500\nOps\n2022-02-02\nyes\nsearch\nsingle\n1\nno\n");
            Assert.Contains("1 Employee Detail Updated...", output);
            Assert.Contains(Header + "1\tAnn\t\tLee\t\t31\t\t5500\t\tOps\t\t2022-02-02\n" + End, output);
        }

        [Fact]
        public void UpdateAndDeleteTellWhenTheServerCannotBeReached()
        {
            // With no server, update and delete each fail to connect and print SqlClient's
            // connection message once apiece.
            string output = Run("update\n1\nAnn\nLee\n31\n5500\nOps\n2022-02-02\nyes\ndelete\n1\nno\n", false);
            Assert.Equal(2, Count(output, "error occurred while establishing a connection"));
        }

        [Fact]
        public void DeleteRemovesOnlyTheRowWithThatId()
        {
            string output = Run(InsertAnn + InsertBob + "delete\n1\nyes\nsearch\nall\nno\n");
            Assert.Contains("1 Employee Detail Deleted...", output);
            Assert.Contains(Header + BobRow + End, output);
        }

        [Fact]
        public void SearchAllListsEveryRowUnderTheHeader()
        {
            string output = Run(InsertAnn + InsertBob + "search\nALL\nno\n");
            Assert.Contains(Header + AnnRow + BobRow + End, output);
        }

        [Fact]
        public void SearchSingleShowsThatRowOnlyAndJustTheHeaderForAnUnknownId()
        {
            // Id 9 was never inserted, so its search prints the header directly followed by End.
            string output = Run(InsertAnn + InsertBob + "search\nsingle\n2\nyes\nsearch\nsingle\n9\nno\n");
            Assert.Contains(Header + BobRow + End, output);
            Assert.Contains(Header + End, output);
        }

        [Fact]
        public void SearchWithAnAnswerOtherThanAllOrSinglePrintsNothing()
        {
            string output = Run("search\nsome\nno\n");
            // End directly after the prompt shows that neither a header nor a row was printed.
            Assert.Contains("(Write Single)\n" + End, output);
        }
    }
}
