// Stand-in for the ECG vendor's SDK (class CMECGInterface), which cannot be had here: its options
// and print-options dialogs, its review window, its PDF report renderer and the Biolog recorder.
// The dialogs take their defaults without a window, the review window and the paper printer print a
// line, the renderer writes a plain one-page PDF, and the recorder is read from the file that the
// environment variable BIOLOG_DEVICE names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace ECG
{
    public class CMECGInterface
    {
        public string m_firstName, m_lastName, m_patientId;
        public int m_dob, m_mob, m_yob, m_gender, m_weight;
        public float m_height;

        private string recorderPatient;
        private XmlDocument options, printOptions;
        private readonly List<string> reports = new List<string>();

        public static void Initialize() { }

        public static void Release() { }

        // The stand-in has no statistical test to switch, and no PDF viewer to keep from opening.
        public void SetStatTest(bool value) { }

        public void DoNotBringUpAdobe() { }

        /// <summary>1 when the file holds an SCP-ECG record: bytes 2 to 5 give the record's length,
        /// little-endian, and it equals the file's size. 0 otherwise, a missing file included.</summary>
        public int Test(string path)
        {
            if (!File.Exists(path)) return 0;
            byte[] head = File.ReadAllBytes(path);
            if (head.Length < 6) return 0;
            return BitConverter.ToUInt32(head, 2) == head.Length ? 1 : 0;
        }

        public string GetCardioViewPath() { return "\\CardioView"; }

        public int ReadOptions(string path) { return Read(path, out options); }

        public int ReadPrintOptions(string path) { return Read(path, out printOptions); }

        public void Options() { options = Defaults("<Options speed=\"25\" gain=\"10\" />"); }

        public void ShowPrintOptionsDialog() { printOptions = Defaults("<PrintOptions layout=\"3x4\" />"); }

        public void SaveOptions(string path) { Save(options, path); }

        public void SavePrintOptions(string path) { Save(printOptions, path); }

        public void Review(string path, int x, int y) { Console.WriteLine("Reviewed " + path); }

        public void Print() { Console.WriteLine("Printed " + reports.Count + " report(s)"); }

        public void AddReport(string path) { reports.Add(path); }

        public void ClearReports() { reports.Clear(); }

        public void SetPatientInfo() { recorderPatient = m_firstName + " " + m_lastName + " (" + m_patientId + ")"; }

        public void ReceiveBiologFile(string path)
        {
            string device = Environment.GetEnvironmentVariable("BIOLOG_DEVICE");
            if (device == null || !File.Exists(device)) return;
            Console.WriteLine("Receiving recording of " + recorderPatient);
            File.Copy(device, path, true);
        }

        /// <summary>Writes the report as a one-page PDF of plain text lines.</summary>
        public void PrintToFile(string pdfPath)
        {
            var lines = new List<string>
            {
                "ECG report",
                "Name: " + m_firstName + " " + m_lastName,
                "Id: " + m_patientId,
                "Date of birth: " + m_dob + "/" + m_mob + "/" + m_yob,
                "Gender: " + m_gender,
                "Speed: " + Option(options, "speed") + " mm/s, gain: " + Option(options, "gain") + " mm/mV, layout: " + Option(printOptions, "layout"),
            };
            foreach (string report in reports)
                lines.Add("Recording: " + Path.GetFileName(report) + " (" + new FileInfo(report).Length + " bytes)");

            var content = new StringBuilder("BT /F1 11 Tf 50 800 Td 16 TL\n");
            foreach (string line in lines)
                content.Append('(').Append(line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") '\n");
            content.Append("ET");
            string[] objects =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                "<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream",
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets) pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            File.WriteAllText(pdfPath, pdf.ToString(), Encoding.GetEncoding(28591));
        }

        private static string Option(XmlDocument doc, string name)
        {
            return doc == null ? "" : doc.DocumentElement.GetAttribute(name);
        }

        private static XmlDocument Defaults(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc;
        }

        private static int Read(string path, out XmlDocument doc)
        {
            doc = null;
            path = path.Replace('\\', Path.DirectorySeparatorChar);
            if (!File.Exists(path)) return 0;
            doc = new XmlDocument();
            doc.Load(path);
            return 1;
        }

        private static void Save(XmlDocument doc, string path)
        {
            path = path.Replace('\\', Path.DirectorySeparatorChar);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            doc.Save(path);
        }
    }
}
