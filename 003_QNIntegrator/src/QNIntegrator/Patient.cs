/*
 * Reads one patient record from an XML file whose root element is Patient, and holds its id, name,
 * gender and the three parts of the birth date behind read-only getters. Program passes the getter
 * values on to the ECG interface. parseXML returns null if the file is missing or any step of
 * reading fails, and logs the error to the log file only when Program.logging is set.
 */
using System;
using System.IO;
using System.Xml;

namespace QNIntegrator
{
    class Patient
    {
        private string id;
        /// <summary>
        /// dob, mob and yob hold the first, second and third '/'-separated parts of dateOfBirth, in
        /// that order.
        /// </summary>
        private int dob;
        private int mob;
        private int yob;
        private string firstName;
        private string lastName;
        private int gender;
        private float height;
        private int weight;

        public Patient()
        {

        }
        public Patient(string i, int DOB, int MOB, int YOB, string fName, string lName, int g, float h, int w)
        {
                id = i;
                dob = DOB;
                mob = MOB;
                yob = YOB;
                firstName = fName;
                lastName = lName;
                gender = g;
                height = h;
                weight = w;
        }

        /// <summary>
        /// For &lt;dateOfBirth&gt;12/05/1980&lt;/dateOfBirth&gt;, the split gives "12", "05" and
        /// "1980", so dob is 12, mob is 5 and yob is 1980.
        /// </summary>
        public static Patient parseXML(string xmlFilePath)
        {
            Patient p = null;
            if(File.Exists(xmlFilePath))
            {
                XmlDocument xmlDoc = new XmlDocument();
                try
                {
                    xmlDoc.Load(xmlFilePath);

                    // Only a root element named Patient matches. If there is none, patient is
                    // null, the next line throws, and the catch leaves p as null.
                    XmlNode patient = xmlDoc.SelectSingleNode("Patient");

                    string id = patient["id"].InnerText;
                    string dob = patient["dateOfBirth"].InnerText;

                    // Only trailing spaces are removed from the names and gender. Leading spaces
                    // and other whitespace stay, and id and dateOfBirth are not trimmed at all.
                    char[] charsToTrim = { ' ' };

                    string firstName = patient["firstName"].InnerText.TrimEnd(charsToTrim);
                    string lastName = patient["lastName"].InnerText.TrimEnd(charsToTrim);
                    Console.WriteLine("LastName: " + lastName);
                    // Convert.ToInt16 throws on text that is not a number or is outside the short
                    // range, so parsing fails and null is returned.
                    int gender = Convert.ToInt16(patient["gender"].InnerText.TrimEnd(charsToTrim));

                    // A date with fewer than two '/' separators makes the index below throw, which
                    // also ends in a null result.
                    string[] splittedDate = dob.Split('/');
                    int dateOfBirth = Convert.ToInt16(splittedDate[0]);
                    int monthOfBirth = Convert.ToInt16(splittedDate[1]);
                    int yearOfBirth = Convert.ToInt16(splittedDate[2]);

                    // Height and weight are always 0 for a patient read from XML.
                    p = new Patient(id, dateOfBirth, monthOfBirth, yearOfBirth, firstName, lastName, gender, 0, 0);


                }
                catch(Exception ex)
                {
                    // The exception text, including its stack trace, goes to the log file only
                    // when the logging flag was switched on in Main.
                    if(Program.logging)
                        Program.LogFile(ex.Message, ex.ToString());
                    Console.WriteLine(ex.Message);
                    Console.WriteLine(ex.StackTrace);
                }
            }
            return p;
        }

        public string getId()
        {
            return id;
        }

        public int getDOB()
        {
            return dob;
        }

        public int getMOB()
        {
            return mob;
        }

        public int getYOB()
        {
            return yob;
        }

        public string getFirstName()
        {
            return firstName;
        }

        public string getLastName()
        {
            return lastName;
        }

        public int getGender()
        {
            return gender;
        }
        
        public float getHeight()
        {
            return height;
        }
        
        public int getWeight()
        {
            return weight;
        }


    }
}
