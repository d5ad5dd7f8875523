/*
 * Handles one incoming SMS passed on the command line as sender number, shortcode and message
 * words, and replies by printing a tagged line to standard output. If the message holds an
 * all-digit word, that word is looked up as a barcode serial through OLE DB and the reply says
 * whether it matched. Each reply goes through sendmessage, which first logs it to a database table
 * via executedb. Any exception is printed and appended to a per-day text file under C:\wasp. Main
 * then waits for a line on standard input before it exits.
 */
using System;


using System.Net.Sockets;

using System.IO;

using System.Data.SqlClient;
using System.Data.OleDb;
using System.Linq;

using System.IO.Ports;

namespace caltarix
{
    class Program
    {

        static void Main(string[] args)
        {

            try
            {
                // args[0] and args[1] are required; if either is missing, the
                // IndexOutOfRangeException is caught below and logged.
                string recipient = args[0];
                string shortcode = args[1];

                // Shortcodes shorter than five characters get no reply, and the program only waits
                // for input.
                if (shortcode.Length >= 5)
                {
                    if (shortcode.Length > 5)
                    {
                        // Keeps the last five characters, so "2012345" becomes "12345".
                        shortcode = shortcode.Substring(shortcode.Length - Math.Min(5, shortcode.Length));
                    }

                    string message = "";
                    // Only args[2] is used for the prefix test and the empty check, so the
                    // argument counts as empty when only whitespace is given. It is lowercased so
                    // that "ID:" also matches.
                    if (args.Length >= 3) { message = args[2].Trim().ToLowerInvariant(); }

                    string pattern = "id:";

                    // Messages starting with "id:" get no reply.
                    if (message.StartsWith(pattern))
                    {

                    }
                    else
                    {

                        // Takes the last nine characters of the sender, so "0712345678" gives
                        // "712345678" and then "+254712345678". A shorter sender is used whole.
                        string tel = recipient.Substring(recipient.Length - Math.Min(9, recipient.Length));
                        recipient = "+254" + tel;
                        shortcode = "+" + shortcode;

                        if (message.Length == 0)
                        {

                        }
                        else
                        {
                            string tmp = "";
                            char[] delimiterChars = { ' ' };
                            // Joins every argument from index 2 onward, so a message split across
                            // several arguments is parsed as one text. RemoveEmptyEntries drops
                            // the trailing space and any doubled spaces.
                            for (int i = 2; i <= args.Length - 1; i++)
                            {
                                tmp = tmp + args[i].Trim().ToLowerInvariant() + " ";
                            }

                            string[] words = tmp.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
                            string str;
                            string serialNo = "";
                            string name = "";

                            if (words.Length > 0)
                            {
                                int nWords = words.Length;
                                // If several words are all digits, the last one becomes serialNo.
                                // Any non-digit word sets name to the first word. For "jane 1234
                                // 5678", name is "jane" and serialNo is "5678". If every word is
                                // digits, name stays empty.
                                for (int j = 0; j < nWords; j++)
                                {
                                    str = words[j];
                                    if (str.All(char.IsDigit))
                                    {
                                        serialNo = str;
                                    }
                                    else
                                    {
                                        name = words[0];
                                    }

                                }

                                if (serialNo != "")
                                {

                                    string SQL = "select * from serials where BarCodes like ?";
                                    // The wildcards on both sides make this a substring match on
                                    // BarCodes. executedb returns "" when no row matches and
                                    // "error" on failure, so both cases get the invalid reply.
                                    string result = executedb(SQL, "%" + serialNo + "%");
                                    if (result.Trim().Equals("error") || result.Trim().Equals(""))
                                    {
                                        sendmessage(shortcode, recipient, "Sorry " + name + ", the submitted details are invalid. Kindly check the number on the barcode and try again.", "1");
                                    }
                                    else
                                    {
                                        sendmessage(shortcode, recipient, "Hi " + name + ".Thank you for participating in the Minemex Mother's Love competition. Keep purchasing Minemex for more chances of winning our amazing experiences", "1");
                                    }

                                }
                                else
                                {
                                    // Reached when no word is made only of digits.
                                    sendmessage(shortcode, recipient, "Sorry, the submitted details are invalid. Kindly check the number on the barcode and try again.", "1");
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                writeError(ex.Message);
            }

            // Blocks until a line arrives on standard input, so the process does not exit straight
            // after printing.
            Console.ReadLine();

        }

        /// <summary>
        /// Chooses the action from the case-sensitive start of SQL. Positional "?" parameters are
        /// bound in argument order, and null becomes DBNull. Returns the scalar's text for select,
        /// "InsertSuccess" for insert or update, and "error" for any other statement or any
        /// failure, including a missing "Subscription" connection string.
        /// </summary>
        private static string executedb(string SQL, params object[] parameters)
        {
            try
            {

                OleDbConnection conn = new OleDbConnection(System.Configuration.ConfigurationManager.ConnectionStrings["Subscription"].ConnectionString);
                OleDbCommand cmd = new OleDbCommand(SQL, conn);
                if (parameters != null)
                {
                    foreach (object value in parameters)
                    {
                        cmd.Parameters.AddWithValue("?", value ?? DBNull.Value);
                    }
                }
                OleDbDataAdapter da = new OleDbDataAdapter(cmd);

                conn.Open();

                if (SQL.StartsWith("select"))
                {
                    string msg = "";

                    try
                    {
                        if (conn.State.ToString() == "Open")
                        {
                            // Concatenating with "" turns a null scalar (no row) into an empty
                            // string.
                            msg = msg + cmd.ExecuteScalar();
                        }
                    }
                    catch
                    {
                        msg = "error";
                    }
                    conn.Close();
                    da.Dispose();
                    return msg;

                }
                else if ((SQL.StartsWith("insert") || SQL.StartsWith("update")))
                {

                    string msg = "";

                    try
                    {
                        cmd.ExecuteNonQuery();
                        msg = "InsertSuccess";
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                        msg = "error";
                    }


                    conn.Close();
                    da.Dispose();
                    return msg;

                }
                else
                {
                    conn.Close();
                    da.Dispose();
                    return "error";
                }

            }
            catch (Exception)
            {
                return "error";
            }

        }

        /// <summary>
        /// Logs the reply to the database first, with the shortcode stripped of "+" stored as ID.
        /// The insert's result is not checked, so the reply is printed even if logging fails.
        /// </summary>
        private static void sendmessage(string shortcode, string recipient, string message, string servicetype)
        {

            string dt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            executedb("insert into SerialsLog_Taltanex (TransactionDate, Sender, Message, ID) values (?, ?, ?, ?)", dt, recipient.Trim(), message, shortcode.Replace("+", "").Trim());

            // Prints a line such as {SMS:TEXT}{}{+12345}{+254712345678}{text}.
            Console.WriteLine("{SMS:TEXT}{}{" + shortcode.Trim() + "}{" + recipient.Trim() + "}{" + message + "}");

        }

        /// <summary>
        /// Returns 1 when it creates today's log file and 0 when the file already exists. The
        /// folder is created first if it is missing.
        /// </summary>
        public static int createLogFile()
        {
            int msg = 0;
            string dt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // Takes the yyyy-MM-dd part and removes the dashes, which gives a yyyyMMdd file name,
            // one file per day.
            string DateF = dt.Substring(0, 10).Replace("-", "");
            string wasp_folder = "C:\\wasp";
            int f = 1;

            if (Directory.Exists(wasp_folder))
            {
                f = 0;
            }
            else
            {
                Directory.CreateDirectory(wasp_folder);
                f = 0;
            }

            if (f == 0)
            {

                string myPath = "C:\\wasp\\" + DateF + ".txt";
                if (File.Exists(myPath) == false)
                {
                    File.Create(myPath).Close();
                    msg = 1;
                }
                else
                {
                    msg = 0;
                }
            }

            return msg;

        }

        /// <summary>
        /// Appends a timestamped line to today's log file.
        /// </summary>
        private static void writeError(string errMsg)
        {

            string dt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string DateF = dt.Substring(0, 10).Replace("-", "");
            string logFile = "C:\\wasp\\" + DateF + ".txt";

            if (File.Exists(logFile) == true)
            {
                TextWriter tw = new StreamWriter(logFile, true);
                tw.WriteLine(dt + "-" + errMsg);
                tw.Close();
            }
            else
            {

                // Creating the folder matters here, because StreamWriter in append mode creates a
                // missing file but not a missing directory.
                createLogFile();
                TextWriter tw = new StreamWriter(logFile, true);
                tw.WriteLine(dt + "-" + errMsg);
                tw.Close();
            }

        }


    }
}
