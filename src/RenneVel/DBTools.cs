/*
 * Writes machine login records to a PostgreSQL database through Npgsql. The constructor builds a
 * connection string from environment variables with built-in fallbacks, plus a fixed database,
 * port and timeout. SaveComputerInfo opens a fresh connection through Connection, registers the
 * computer once and then adds a login row. Failures are reported through the bool result and the
 * errorMessage field rather than as exceptions.
 */
using System;
using Npgsql;
using System.Data.Sql;

namespace RenneVel {
    public class DBTools {
        public string ServerIp;
        public string Port;
        public string UserName;
        public string UserPassword;
        public string Database;
        public string Timeout;
        public string errorMessage;
        string connString;
        NpgsqlConnection dbconn;

        public DBTools() {
            ServerIp = Environment.GetEnvironmentVariable("RENNEVEL_DB_SERVER") ?? "203.0.113.10";

            UserName = Environment.GetEnvironmentVariable("RENNEVEL_DB_USER") ?? "factoryuser";

            UserPassword = Environment.GetEnvironmentVariable("RENNEVEL_DB_PASSWORD") ?? "<db-password>";

            Database = "turtledb";

            Timeout = "5";

            Port = "5432";

            // Npgsql reads Timeout as the connection timeout in seconds, so an unreachable server
            // makes Connection fail after about five seconds.
            connString = "Server=" + ServerIp + ";Port=" + Port + ";User Id=" + UserName + ";Password=" + UserPassword + ";Database=" + Database + ";Timeout=" + Timeout;
            errorMessage = "";
        }

        public bool SaveComputerInfo(string id, string name, string mac, string osv, string pname, string swversion) {
            //save setup data to workpcdata table.
            //parameters:pc id(ex,macaddress),pc anem(ex,computer name),pc mac,os version, project name,ToolSoftware version
            errorMessage = "";
            if (Connection()) {
                try {
                    int result;

                    NpgsqlCommand cmd = new NpgsqlCommand();
                    cmd.Connection = dbconn;

                    // The count makes the computerid row be inserted only the first time this ID
                    // is seen. Later calls go straight to the login insert.
                    cmd.CommandText = "select count(compid) from computerid where compid=@compid;";
                    cmd.Parameters.AddWithValue("@compid", id);
                    result = Convert.ToInt32(cmd.ExecuteScalar());
                    // The same command object is reused for the next statement, so the lookup's
                    // parameter is removed first.
                    cmd.Parameters.Clear();

                    if (result == 0) {
                        cmd.CommandText = "INSERT INTO computerid (compid,compname,macaddress,os) VALUES (@compid,@compname,@macaddress,@os)";
                        cmd.Parameters.AddWithValue("@compid", id);
                        cmd.Parameters.AddWithValue("@compname", name);
                        cmd.Parameters.AddWithValue("@macaddress", mac);
                        cmd.Parameters.AddWithValue("@os", osv);
                        result = cmd.ExecuteNonQuery();
                    }

                    // Adds one row per call. The date and the full timestamp come from the local
                    // clock, manufacturer is empty and sn is zero.
                    cmd.CommandText = "INSERT INTO factoryprogram (compid,logindate,logintime,project,swversion,manufacturer,sn) VALUES (@compid,@logindate,@logintime,@project,@swversion,@manufacturer,@sn)";
                    cmd.Parameters.AddWithValue("@compid", id);
                    cmd.Parameters.AddWithValue("@logindate", DateTime.Now.Date);
                    cmd.Parameters.AddWithValue("@logintime", DateTime.Now);
                    cmd.Parameters.AddWithValue("@project", pname);
                    cmd.Parameters.AddWithValue("@swversion", swversion);
                    cmd.Parameters.AddWithValue("@manufacturer", "");
                    cmd.Parameters.AddWithValue("@sn", 0);

                    result = cmd.ExecuteNonQuery();

                    dbconn.Close();

                    return true;
                } catch (Exception e) {
                    errorMessage = e.ToString();
                    dbconn.Close();
                    return false;
                }
            } else {
                // Connection has already stored the exception text, and this prefixes it.
                errorMessage = "Savestring fail: " + errorMessage;
                return false;
            }
        }
        /// <summary>
        /// Opens a new connection on each call and stores it in dbconn for the caller. On success
        /// errorMessage becomes "ok"; on failure it holds the exception text.
        /// </summary>
        private bool Connection() {
            errorMessage = "";
            try {
                dbconn = new NpgsqlConnection(connString);
                dbconn.Open();
                errorMessage = "ok";
                return true;
            } catch (NpgsqlException e) {
                errorMessage = e.ToString();
                dbconn.Close();
                return false;

            } catch (SystemException e) {
                errorMessage = e.ToString();
                dbconn.Close();
                return false;
            }
        }
    }

}
