/*
 * Runs a console loop that periodically executes a shell command taken from Settings.json. Main
 * reads the "cmd" and "time_gap" keys through Readjson and asks for confirmation. BackUp then
 * stores the command in the static cmd_string and starts a timer. On each tick, T_Elapsed turns
 * the tick time into a dash-separated stamp, puts it in place of "template" in the command, and
 * runs the result through cmd.exe via ExecuteCmd.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Timers;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Linq;


namespace GalvaTo
{
    class Program
    {
        /// <summary>
        /// Set by BackUp before the timer is enabled; T_Elapsed does nothing while it is null.
        /// </summary>
        public static string cmd_string = null;
        public static string time_now;

        static void Main(string[] args)
        {

            // Background thread, so its endless loop does not keep the process alive once the
            // foreground thread ends.
            Thread t = new Thread(new ParameterizedThreadStart(get_time));
            t.IsBackground = true;
            t.Start();


            string temp_cmd_string = Readjson("cmd");
            string temp_time_gap = Readjson("time_gap");

            // Readjson returns "ERROR" on any failure, so a missing key or unreadable file skips
            // straight to waiting for Enter.
            if (temp_cmd_string != "ERROR" && temp_time_gap != "ERROR")
            {
                Console.Write("Msg: Do you want to backUp dataset? [Y/n]");

                string check = Console.ReadLine().ToLower();

                // Input is lower-cased, so "Y" also starts the backup; any answer other than y or
                // n is echoed before waiting for Enter.
                if (check == "y")
                {
                    Console.WriteLine("Msg: Press ctrl + c to exit.");
                    // time_gap is the timer interval in milliseconds and must parse as an integer;
                    // BackUp blocks until Enter is pressed.
                    BackUp(temp_cmd_string, Convert.ToInt32(temp_time_gap));
                }

                if (check == "n")
                {
                    Console.WriteLine("Msg: Bye!");
                    System.Environment.Exit(0);
                }
                Console.Write(check);
                
                Console.ReadLine();


            }
            else
            {
                Console.ReadLine();
            }
        }

        public static void BackUp(string cmd_string, int time_gap)
        {
            Program.cmd_string = cmd_string;

            System.Timers.Timer t = new System.Timers.Timer(time_gap);
            t.Enabled = true;
            t.Elapsed += new System.Timers.ElapsedEventHandler(T_Elapsed);

            // Blocks here so the process stays alive while the timer keeps raising Elapsed on
            // thread-pool threads.
            Console.ReadLine();
        }

        private static void T_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {

            if (cmd_string != null)
            {
                string stringtime = e.SignalTime.ToString();
                // Makes the time usable in file names, e.g. 12:30:05 becomes 12-30-05; the overall
                // shape follows the current culture.
                stringtime = stringtime.Replace(":", "-");
                stringtime = stringtime.Replace(" ", "-");
                stringtime = stringtime.Replace("/", "-");

                Console.WriteLine("msg: " + stringtime);

                // Every occurrence of "template" in the configured command is replaced.
                string finalcmd = cmd_string.Replace("template", stringtime);


                ExecuteCmd(finalcmd);

                Console.WriteLine("Msg: backup " + finalcmd);

            }
        }


        /// <summary>
        /// 多线程调用方法
        /// </summary>
        public static void get_time(Object parameter)
        {
            while (true)
            {
                string stringtime;
                DateTime localTime;
                localTime = DateTime.Now;
                localTime = localTime.ToLocalTime();//转为本地时间 
                stringtime = localTime.ToString();

                stringtime = stringtime.Replace(":", "-");
                stringtime = stringtime.Replace(" ", "-");
                stringtime = stringtime.Replace("/", "-");

                time_now = stringtime;

                Thread.Sleep(1000);
            }
        }      //线程方法


        public static string Readjson(string key)
        {
            try {
                string file = @"Settings.json";
                using (StreamReader sr = File.OpenText(file))
                {
                    using (JsonTextReader reader = new JsonTextReader(sr))
                    {
                        JObject jObject = (JObject)JToken.ReadFrom(reader);
                        // A missing key gives null here, and the exception from ToString is caught
                        // below, so it also yields "ERROR".
                        return jObject[key].ToString();
                    }
                }

            }
            catch (System.Exception)
            {
                Console.WriteLine("ERROR:   Unable to read Settings.json");
                return "ERROR";
            }

        }

        private static string ExecuteCmd(string strInput)
        {
            System.Diagnostics.Process process = new System.Diagnostics.Process();
            process.StartInfo.FileName = "cmd.exe";
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.CreateNoWindow = true;
            process.Start();
            process.BeginErrorReadLine();
            // Appending &exit makes cmd.exe quit after the command, which lets ReadToEnd below
            // reach end of stream.
            process.StandardInput.WriteLine(strInput + "&exit");
            process.StandardInput.AutoFlush = true;
            // Standard error is drained in the background and dropped; standard output is read here.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            process.Close();


            return output;
        }

        /// <summary>  
        /// 多线程调用方法  
        /// </summary>  
        public static void ThreadMethod(Object parameter)
        {
            Console.WriteLine("{0}开始执行。", Thread.CurrentThread.Name);
        }
    }
}
