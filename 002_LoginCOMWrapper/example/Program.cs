// Does the calling program's part: signs in, reads the GP application's current patient and
// consultation, searches the practice database, reads the first patient found and files an attachment.
// Usage: Example USER PASSWORD chi|nhs SEARCH FILING.xml ATTACHMENT
using System;
using System.IO;
using LoginCOMWrapper;

var wrapper = new LCWrapper();
Console.WriteLine("Login: " + wrapper.Login(args[0], args[1], args[2] == "chi"));
Console.WriteLine("Current patient: " + wrapper.GetCurrentPatientId());
Console.WriteLine("Current consultation: " + wrapper.GetCurrentConsultation(out int consultation) + " " + consultation);

wrapper.FindPatient(args[3], out string patients);
Console.WriteLine("Found: " + patients);
string[] first = patients.Length > 0 ? patients.Split('~')[0].Split(',') : ["0", "", "", "", "", ""];
int id = int.Parse(first[0]);

bool found = wrapper.GetPatientByID(id, out string firstName, out string lastName, out string gender, out string dob, out string number, out string error);
Console.WriteLine($"By id {id}: {found} {firstName} {lastName} {gender} {dob} {number} {error}");
found = wrapper.GetPatientByNhsNumber(first[5], out int patientId, out firstName, out lastName, out gender, out dob, out error);
Console.WriteLine($"By number {first[5]}: {found} {patientId} {firstName} {lastName} {gender} {dob} {error}");
found = wrapper.GetPatientHeightWeight(id, out string height, out string weight, out error);
Console.WriteLine($"Height and weight: {found} {height} {weight} {error}");

Console.WriteLine("Filed: " + wrapper.FileAttachment(File.ReadAllText(args[4]), args[5], out error) + " " + error);
wrapper.Disconnect();
