/*
 * Registers this PC through ComputerInfo against a PostgreSQL database and counts the rows
 * written. Register joins the private thread that the constructor starts, so the row exists before
 * it is queried. The test deletes the rows for its computer id, registers twice and expects one
 * computerid row but two factoryprogram rows. It then expects SaveComputerInfo to return false
 * with an errorMessage for a refused port and for a wrong password. The finally block restores
 * both environment variables.
 */
using System;
using System.Reflection;
using System.Threading;
using Npgsql;
using RenneVel;
using Xunit;

// Needs the local PostgreSQL with role factoryuser, database turtledb and db/schema.sql loaded.
// RENNEVEL_DB_SERVER points DBTools at it (127.0.0.1 unless the run sets its own).
public class ComputerInfoTests
{
    /// <summary>
    /// The field is read by its private name "th", so renaming it breaks this helper.
    /// </summary>
    static ComputerInfo Register(string version)
    {
        ComputerInfo ci = new ComputerInfo(version);
        // The database write runs on the thread the constructor starts.
        ((Thread)typeof(ComputerInfo).GetField("th", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ci)).Join();
        return ci;
    }

    /// <summary>
    /// Also used for the DELETE statements, where the returned value is ignored.
    /// </summary>
    static long Scalar(NpgsqlConnection conn, string sql, string id)
    {
        using (NpgsqlCommand cmd = new NpgsqlCommand(sql, conn))
        {
            cmd.Parameters.AddWithValue("id", id);
            return Convert.ToInt64(cmd.ExecuteScalar());
        }
    }

    [Fact]
    public void RegistersThePcOnceAndEveryProgramStart()
    {
        string server = Environment.GetEnvironmentVariable("RENNEVEL_DB_SERVER");
        // A server the run already set is kept; otherwise the local one is used.
        Environment.SetEnvironmentVariable("RENNEVEL_DB_SERVER", server ?? "127.0.0.1");
        try
        {
            DBTools db = new DBTools();
            // The connection uses DBTools' own settings, so the test counts rows in the same
            // database DBTools writes to.
            using (NpgsqlConnection conn = new NpgsqlConnection("Host=" + db.ServerIp + ";Port=" + db.Port + ";Username=" + db.UserName + ";Password=" + db.UserPassword + ";Database=" + db.Database))
            {
                conn.Open();
                // The first registration only learns the id; the deletes then start both counts
                // from zero.
                string id = Register("1.0").ComputerID;
                Scalar(conn, "DELETE FROM computerid WHERE compid=@id", id);
                Scalar(conn, "DELETE FROM factoryprogram WHERE compid=@id", id);

                // A new instance gives the same id, so the id is stable across program starts.
                Assert.Equal(id, Register("1.0").ComputerID);
                Register("1.0");

                Assert.Equal(1, Scalar(conn, "SELECT count(*) FROM computerid WHERE compid=@id", id));
                Assert.Equal(2, Scalar(conn, "SELECT count(*) FROM factoryprogram WHERE compid=@id AND project='Gen2E' AND swversion='1.0'", id));
            }

            // Port 1 on the local host refuses the connection.
            Environment.SetEnvironmentVariable("RENNEVEL_DB_SERVER", "127.0.0.1:1");
            DBTools unreachable = new DBTools();
            Assert.False(unreachable.SaveComputerInfo("id", "name", "mac", "os", "Gen2E", "1.0"));
            Assert.Contains("Connection refused", unreachable.errorMessage);

            // The account comes from the settings when they are given.
            Environment.SetEnvironmentVariable("RENNEVEL_DB_SERVER", server ?? "127.0.0.1");
            Environment.SetEnvironmentVariable("RENNEVEL_DB_PASSWORD", "not-the-password");
            DBTools refused = new DBTools();
            Assert.False(refused.SaveComputerInfo("id", "name", "mac", "os", "Gen2E", "1.0"));
            Assert.Contains("password authentication failed", refused.errorMessage);
        }
        finally
        {
            // Restores the original value, which may be null.
            Environment.SetEnvironmentVariable("RENNEVEL_DB_SERVER", server);
            Environment.SetEnvironmentVariable("RENNEVEL_DB_PASSWORD", null);
        }
    }
}
