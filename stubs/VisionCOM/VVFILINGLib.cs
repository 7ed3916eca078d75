// Stand-in for the GP system's filing COM library (VVFILINGLib), which cannot be had here. Well-formed
// filing XML is filed: when the environment variable GP_FILING_OUT names a file, the XML is written
// there. Consultations always open.
using System;
using System.Xml;

namespace VVFILINGLib
{
    public enum VvFilingResultConstants
    {
        VVFILING_RESULT_SUCCESS,
        VVFILING_RESULT_FAILED,
        VVFILING_RESULT_PATIENTLOCKED,
        VVFILING_RESULT_EXCEEDSMAXIMUMSIZE,
    }

    public enum VvConsultationReturnCodes
    {
        VVFILING_CONSULTATIONS_STATUS_OPENED,
        VVFILING_CONSULTATIONS_STATUS_LOCKED,
    }

    public interface VisionFilingObject
    {
        VvFilingResultConstants File(string xml, out string error);

        VvConsultationReturnCodes OpenConsultation(int patientId, string consultationType, string date, int clinician, string duration, int flags);
    }

    public class VisionFilingObjectClass : VisionFilingObject
    {
        public VvFilingResultConstants File(string xml, out string error)
        {
            try
            {
                new XmlDocument().LoadXml(xml);
            }
            catch (XmlException ex)
            {
                error = ex.Message;
                return VvFilingResultConstants.VVFILING_RESULT_FAILED;
            }
            error = "";
            string output = Environment.GetEnvironmentVariable("GP_FILING_OUT");
            if (!string.IsNullOrEmpty(output)) System.IO.File.WriteAllText(output, xml);
            return VvFilingResultConstants.VVFILING_RESULT_SUCCESS;
        }

        public VvConsultationReturnCodes OpenConsultation(int patientId, string consultationType, string date, int clinician, string duration, int flags)
        {
            return VvConsultationReturnCodes.VVFILING_CONSULTATIONS_STATUS_OPENED;
        }
    }
}
