/*
 * Converts an ECG file into a PDF through CMECGInterface, run as a command-line tool. It can fill
 * in patient data from an XML file and can follow a separate biolog path. Main parses the
 * arguments and sets the static logging flag before building a Program, whose constructor calls
 * CMECGInterface.Initialize and then creates the interface instance. Main then calls either
 * startProcess, or readAllOptions followed by processBiolog. Both processing methods call
 * CMECGInterface.Release and then Environment.Exit, so no code after them in Main runs. Options
 * and print options are read from XML files under the user's personal folder; if a read returns 0,
 * the matching dialog is shown and its result is saved.
 */
using System;
using ECG;
using CommandLine.Utility;
using System.IO;

namespace QNIntegrator
{
    class Program
    {
        private CMECGInterface intf;
        private string scpFileName, pdfFileName;
        private Patient currentPatient;
        /// <summary>
        /// The flag is static so Patient.parseXML can read it. Main sets it before any Program is
        /// built, so errors in the patient XML are also logged when the flag is on.
        /// </summary>
        public static bool logging = false;

        /// <summary>
        /// Writes the message and stack trace of an exception that nothing else caught, which
        /// leaves it on the console.
        /// </summary>
        static void MyHandler(object sender, UnhandledExceptionEventArgs args)
        {
            Exception e = (Exception)args.ExceptionObject;
            Console.WriteLine(e.Message);
            Console.WriteLine(e.StackTrace);
        }

        [STAThread]
        static void Main(string[] args)
        {
            Console.WriteLine("Starting QNIntegrator");

            AppDomain currentDomain = AppDomain.CurrentDomain;
            currentDomain.UnhandledException += new UnhandledExceptionEventHandler(MyHandler);

            Arguments argsClass = new Arguments(args);
            // Both paths must be longer than five characters: "a.scp" (5) is rejected and "ab.scp"
            // (6) is accepted. An argument that was not given reads as null.
            if (argsClass["file"] != null && argsClass["file"].Length>5 && argsClass["output"] != null && argsClass["output"].Length > 5)
            {
                bool biolog = false;
                if (argsClass["biolog"] != null)
                {
                    // The comparison is case-sensitive, so "On" leaves biolog off. A bare -biolog
                    // is stored as "true", which does not switch it on either.
                    if (argsClass["biolog"].Equals("on"))
                    {
                        biolog = true;
                    }
                }
                if (argsClass["logging"] != null)
                {
                    if (argsClass["logging"].Equals("on"))
                    {
                        logging = true;
                    }
                }
                Program p;

                // A patient path that does not exist is ignored without any message, and the
                // program runs with no patient data.
                if (argsClass["patient"] != null && File.Exists(argsClass["patient"]))
                {
                    p = new Program(argsClass["file"], argsClass["output"], argsClass["patient"]);
                }
                else
                {
                    p = new Program(argsClass["file"], argsClass["output"]);
                }
                // processBiolog does not read options itself, so this path calls readAllOptions
                // first. startProcess calls it on its own.
                if (biolog)
                {
                    p.readAllOptions();
                    p.processBiolog();

                }
                else
                    p.startProcess();
            }
            else
            {
                    Console.WriteLine("Invalid arguments!");
            }

        }



        public Program(string fName, string oFName)
        {
            scpFileName = fName;
            pdfFileName = oFName;
            
            Console.WriteLine("Initalizing CMECGInterface");
            CMECGInterface.Initialize();
            Console.WriteLine("Creating instance of CMECGInterface");
            intf = new CMECGInterface();
        }

        /// <summary>
        /// The patient XML is parsed before the interface is initialized. If parseXML returns null,
        /// no patient fields are set on the interface.
        /// </summary>
        public Program(string fName, string oFName, string patientXml)
        {
            scpFileName = fName;
            pdfFileName = oFName;
            currentPatient = Patient.parseXML(patientXml);
            Console.WriteLine("Initalizing CMECGInterface");
            CMECGInterface.Initialize();
            Console.WriteLine("Creating instance of CMECGInterface");
            intf = new CMECGInterface();
            if (currentPatient != null)
            {
                Console.WriteLine("Program constructor: patient is NOT null - setting parameters:");
                intf.m_firstName = currentPatient.getFirstName();
                Console.WriteLine(" > First name: " + currentPatient.getFirstName());
                intf.m_lastName = currentPatient.getLastName();
                Console.WriteLine(" > Last name: " + currentPatient.getLastName());
                intf.m_dob = currentPatient.getDOB();
                Console.WriteLine(" > DOB: " + currentPatient.getDOB());
                intf.m_mob = currentPatient.getMOB();
                Console.WriteLine(" > MOB: " + currentPatient.getMOB());
                intf.m_yob = currentPatient.getYOB();
                Console.WriteLine(" > YOB: " + currentPatient.getYOB());
                intf.m_gender = currentPatient.getGender();
                Console.WriteLine(" > Gender: " + currentPatient.getGender());
                intf.m_patientId = currentPatient.getId();
                Console.WriteLine(" > Id: " + currentPatient.getId());
                intf.m_height = currentPatient.getHeight();
                Console.WriteLine(" > Height: " + currentPatient.getHeight());
                intf.m_weight = currentPatient.getWeight();
                Console.WriteLine(" > Weight: " + currentPatient.getWeight());
            }



        }

        /// <summary>
        /// Reads the options, then lets the code returned by intf.Test choose the output. Codes 1
        /// to 3 produce a PDF: 2 runs Review first and 3 also calls Print. For example, result 3
        /// runs AddReport, Print and PrintToFile. Any other result, such as 0 or 4, releases the
        /// interface and exits with -1.
        /// </summary>
        public void startProcess()
        {

            readAllOptions();


            Console.WriteLine("SCP file: " + scpFileName);
            Console.WriteLine("PDF file: " + pdfFileName);

            intf.SetStatTest(false);
            // Test runs on the path before the file's existence is checked below.
            int result = intf.Test(scpFileName);
            Console.WriteLine("Test result: " + result);

            // A missing SCP file releases the interface and ends the process with -1, so no PDF is
            // made.
            if (!File.Exists(scpFileName))
            {
                if (logging)
                     LogFile("Couldn't find scp file in given path: " + scpFileName, "FileNotFound");
                Console.WriteLine("Couldn't find scp file in given path: " + scpFileName);
                CMECGInterface.Release();
                Environment.Exit(-1);

            }

            if (result > 0 && result <= 3)
            {
                if (result == 2)
                {
                     Console.WriteLine("Executing Review");
                     intf.Review(scpFileName, 0, 0);
                }

                // The file is checked again after Review. If it is gone, the process still exits
                // with 0 but writes no PDF.
                if (File.Exists(scpFileName))
                {
                    Console.WriteLine("File exists - adding report");
                    intf.AddReport(scpFileName);
                    if (result == 3)
                    {
                        intf.Print();
                    }
                    Console.WriteLine("Saving PDF");
                    intf.PrintToFile(pdfFileName);
                    intf.DoNotBringUpAdobe();
                    intf.ClearReports();
                }
                CMECGInterface.Release();
                Environment.Exit(0);
            }
            else
            {
                CMECGInterface.Release();
                Environment.Exit(-1);
            }
        }

        /// <summary>
        /// Builds each path by joining the personal folder, the interface's path and the file name
        /// as strings, with no separator added after the personal folder. A read result of 0 opens
        /// the dialog and saves its choices, so the next run can read the file.
        /// </summary>
        private void readAllOptions()
        {
            Console.WriteLine("Trying to read options");
            string path = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + intf.GetCardioViewPath() + "\\options.xml";
            if (intf.ReadOptions(path) == 0)
            {
                intf.Options();
                intf.SaveOptions(path);
            }

            Console.WriteLine("Trying to read print options");
            string pathPrintOptions = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + intf.GetCardioViewPath() + "\\printoptions.xml";
            Console.WriteLine(pathPrintOptions);
            if (intf.ReadPrintOptions(pathPrintOptions) == 0)
            {
                intf.ShowPrintOptionsDialog();
                intf.SavePrintOptions(pathPrintOptions);
            }
            Console.WriteLine("Finished reading all options");
        }

        /// <summary>
        /// Unlike readAllOptions, this always shows the options dialog, whatever ReadOptions
        /// returns.
        /// </summary>
        private void changeOptions()
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + intf.GetCardioViewPath() + "\\options.xml";
            intf.ReadOptions(path);
            intf.Options();
            intf.SaveOptions(path);
        }

        private void changePrintOptions()
        { 
            string pathPrintOptions = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + intf.GetCardioViewPath() + "\\printoptions.xml";
            intf.ReadPrintOptions(pathPrintOptions);
            intf.ShowPrintOptionsDialog();
            intf.SavePrintOptions(pathPrintOptions);
        }

        /// <summary>
        /// Copies the patient fields to the interface again (the constructor already does this),
        /// calls SetPatientInfo, and has ReceiveBiologFile write to scpFileName. A PDF is produced
        /// only if that file then exists. The process always exits with 0, even when the file was
        /// not received.
        /// </summary>
        private void processBiolog()
        {
            Console.WriteLine("Entering processBiolog()");
            if (currentPatient != null)
            {
                Console.WriteLine("processBiolog(): patient is NOT null - setting parameters:");
                intf.m_firstName = currentPatient.getFirstName();
                Console.WriteLine(" > First name: " + currentPatient.getFirstName());
                intf.m_lastName = currentPatient.getLastName();
                Console.WriteLine(" > Last name: " + currentPatient.getLastName());
                intf.m_dob = currentPatient.getDOB();
                Console.WriteLine(" > DOB: " + currentPatient.getDOB());
                intf.m_mob = currentPatient.getMOB();
                Console.WriteLine(" > MOB: " + currentPatient.getMOB());
                intf.m_yob = currentPatient.getYOB();
                Console.WriteLine(" > YOB: " + currentPatient.getYOB());
                intf.m_gender = currentPatient.getGender();
                Console.WriteLine(" > Gender: " + currentPatient.getGender());
                intf.m_patientId = currentPatient.getId();
                Console.WriteLine(" > Id: " + currentPatient.getId());
                intf.m_height = currentPatient.getHeight();
                Console.WriteLine(" > Height: " + currentPatient.getHeight());
                intf.m_weight = currentPatient.getWeight();
                Console.WriteLine(" > Weight: " + currentPatient.getWeight());



            }
            Console.WriteLine();
            Console.WriteLine("Setting PatientInfo");
            intf.SetPatientInfo();

            Console.WriteLine("Saving results to SCP");
            intf.ReceiveBiologFile(scpFileName);

            if (File.Exists(scpFileName))
            {
                Console.WriteLine("Recieved file - executing Review");
                intf.Review(scpFileName, 0, 0);
                Console.WriteLine("Adding report");
                intf.AddReport(scpFileName);
                Console.WriteLine("Saving PDF");
                intf.PrintToFile(pdfFileName);
                intf.DoNotBringUpAdobe();
                intf.ClearReports();
            }
            else
            {
                Console.WriteLine("SCP file doesn't exists!");
            }
            CMECGInterface.Release();
            Environment.Exit(0);

        }


        /// <summary>
        /// Adds a three-line entry to logfile.txt in the current working directory, creating the
        /// file on first use. Callers pass a message and either the full exception text or a short
        /// label.
        /// </summary>
        public static void LogFile(string sExceptionName, string sEventName)
        {
            StreamWriter log;

            if (!File.Exists("logfile.txt"))
            {
                log = new StreamWriter("logfile.txt");
            }
            else
            {
                log = File.AppendText("logfile.txt");
            }

            // Write to the file:
            log.WriteLine("Data Time:" + DateTime.Now);
            log.WriteLine("Exception Name:" + sExceptionName);
            log.WriteLine("Event Name:" + sEventName);

            // Close the stream:
            log.Close();
        }
    }
}
