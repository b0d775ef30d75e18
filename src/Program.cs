/*
 * Runs a long-lived loop that keeps a configured list of servers updated through NxTalkie signals.
 * Startup checks the config, removes a leftover stop file and old log files, then binds a loopback
 * port on a separate thread so that a second copy fails to bind and exits. The main thread waits
 * on myServerBound until that bind succeeds, sends a start signal to each server, and then repeats
 * an IP update round followed by a minute of once-a-second stop-file checks. Finding the stop file
 * sends stop signals, deletes the file and ends the process.
 */
using System;
using System.Threading;

using System.IO;
using System.Net.Sockets;
using System.Net;
using NordazaLib;
using log4net;

namespace main
{
    class Program
    {
        private Config cfg;
        private ILog log;
        private NxTalkie nxTalkie;
        /// <summary>
        /// Set by StartMyServer only after the listener has started; _main blocks on it so that
        /// nothing is signalled before the port is held.
        /// </summary>
        private ManualResetEventSlim myServerBound = new ManualResetEventSlim();

        public Program()
        {
            Lib.InitAll();
            cfg = Config.GetInstance();
            log = LogManager.GetLogger(typeof(Program));
            nxTalkie = NxTalkie.GetInstance();
        }


        private void StartMyServer()
        {
            try
            {
                var tcpListener = new TcpListener(IPAddress.Loopback, Global.MY_PORT);
                tcpListener.Start();
                myServerBound.Set();

                while (true)
                {
                    // Each connection is closed at once; the listener only serves to keep the port
                    // occupied.
                    tcpListener.AcceptTcpClient().Close();
                }
            }
            catch (Exception)
            {
                log.Error("Program.StartMyServer, Couldn't start MyServer. There might be another instance running.");
                Environment.Exit(-1);
            }
        }

        private void deleteOldLogFiles()
        {
            // The yyyy-MM-dd form sorts as text in date order, so names with earlier dates compare
            // lower than this cutoff from ten days ago.
            string old = DateTime.Now.AddDays(-10).ToString("yyyy-MM-dd");

            foreach (string f in Directory.GetFiles(NxPath.LOG_PATH))
            {
                if (Path.GetFileName(f).Contains("-"))
                {
                    // Only the log prefix and dash are removed; the rest of the path is compared
                    // as text with the cutoff, and anything sorting lower is deleted.
                    if (f.Replace(NxPath.LOG_FILENAME + "-", "").CompareTo(old) < 0)
                    {
                        log.InfoFormat("Program.deleteOldLogFiles, Deleting file, {0}.", f);
                        File.Delete(f);
                    }
                }
            }
        }


        private void _main()
        {
            if (cfg.IsValid() == false)
            {
                log.Error("Program._main, Invalid config value!");
                Environment.Exit(-1);
            }


            Console.WriteLine("*********************************************************************");
            Console.WriteLine(Global.NAME_VERSION);
            Console.WriteLine("  Company : " + Global.NX_COMPANY);
            Console.WriteLine("  Homepage : " + Global.NX_HOMEPAGE);
            Console.WriteLine("  Email : " + Global.NX_EMAIL);
            Console.WriteLine("*********************************************************************");


            log.InfoFormat("Program._main, Starting {0}.", Global.NAME_VERSION);
            // A stale stop file must go first, or the first second of polling would shut the
            // process down straight away.
            if(File.Exists(NxPath.STOP_FILE))
            {
                log.Info("Program._main, Stop file found at startup. We delete the file.");
                File.Delete(NxPath.STOP_FILE);
            }


            deleteOldLogFiles();

            // This is a foreground thread blocked in accept, so the process only ends through
            // Environment.Exit. No server is signalled before the port is bound.
            var t = new Thread(StartMyServer);
            t.Start();
            myServerBound.Wait();
            log.InfoFormat("Program._main, MyServer started. Port = {0}.", Global.MY_PORT);
            log.Info(cfg.ToString());

            var counter = 0;

            // Start signals go out once, and their return values are ignored.
            foreach(string server in cfg.GetServerArr())
            {
                nxTalkie.Signal(server, Global.SIGNAL_START);
            }

            for (;;)
            {
                log.Info("Program._main, Sending IPUPDATE.");
                foreach (string server in cfg.GetServerArr())
                {
                    int ret = nxTalkie.Signal(server, Global.SIGNAL_IPUPDATE);

                    // Return values other than these three are not logged.
                    if (ret == NxTalkie.CONN_ERR)
                    {
                        log.ErrorFormat("Program._main, Connection error! IP = {0}.", server);
                    }
                    else if (ret == NxTalkie.LOGIN_ERR)
                    {
                        log.ErrorFormat("Program._main, Login error! IP = {0}.", server);
                    }
                    else if (ret == NxTalkie.STATIC_ERR)
                    {
                        log.InfoFormat("Static IP association found!");
                    }
                }   // foreach

                // Sixty one-second sleeps make up a cycle of about a minute, while a stop request
                // is noticed within about a second.
                for(int i = 0; i < 60; i++)
                {
                    Thread.Sleep(1000);
                    if (File.Exists(NxPath.STOP_FILE))
                    {
                        log.Info("Program._main, Stop file found. We are closing.");

                        foreach (string server in cfg.GetServerArr())
                        {
                            nxTalkie.Signal(server, Global.SIGNAL_STOP);
                        }

                        File.Delete(NxPath.STOP_FILE);
                        // A requested stop also ends with exit code -1.
                        Environment.Exit(-1);
                    }
                }   // for

                // The check runs before the increment, so cleanup first happens on cycle 62
                // (counter 61), then every 61 cycles after the reset to 0 and increment to 1,
                // roughly hourly.
                if (counter > 60)
                {
                    deleteOldLogFiles();
                    counter = 0;
                }
                counter++;
            }   // for(;;)
        }

        public void startMain()
        {
            _main();
        }

        /// <summary>
        /// startMain never returns normally; the process ends only through Environment.Exit.
        /// </summary>
        static void Main(string[] args)
        {
            Program p = new Program();
            p.startMain();
        }
    }
}
