/*
 * Exposes a COM-visible object that lets a COM client log in through a login COM library, read the
 * patient or consultation currently selected in the running application, look up patients and
 * their latest height and weight through the VisOLEDB provider, and hand filing XML to a filing
 * COM object. Login must run first: it creates the two COM objects the other methods call through
 * and stores the credentials and identifier column that every database query uses. Each database
 * method opens a new connection through OpenConnection, fills a DataSet and returns values through
 * out strings that start as "?". A connection stays open until the next query replaces it or
 * Disconnect closes it.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Runtime.InteropServices;

namespace LoginCOMWrapper
{
    /// <summary>
    /// COM clients reach this class only through the dispatch IDs of LCWrapper_Interface, because
    /// ClassInterfaceType.None generates no class interface, and they sink events through
    /// LCWrapper_Events.
    /// </summary>
    [Guid("3C477276-C566-4caa-AE90-A2D4A134C6A6")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(LCWrapper_Events))]
    public class LCWrapper : LCWrapper_Interface
    {
        /// <summary>
        /// Null until the first database method runs, so Disconnect before then throws internally
        /// and the exception is swallowed.
        /// </summary>
        OleDbConnection con;
        /// <summary>
        /// Created by Login; any method that uses these before Login throws NullReferenceException.
        /// </summary>
        VISIONLOGINCOMLib.VisionLoginClass v_login = null;
        VVFILINGLib.VisionFilingObject filing = null;
        /// <summary>
        /// Set by Login and written into every connection string that OpenConnection builds.
        /// </summary>
        string userName = "";
        string password = "";
        /// <summary>
        /// Identifier column named in every patient query; it stays nhs_no until Login sets it from
        /// useChi.
        /// </summary>
        string id_field = "nhs_no";

        public LCWrapper()
        {
        }

        /// <summary>
        /// The COM Login call takes no arguments, so login and pwd are used only for the database
        /// connection. The credentials and column are stored even when login fails, and each call
        /// replaces any COM objects from an earlier call.
        /// </summary>
        public bool Login(string login, string pwd, bool useChi)
        {
            id_field = (useChi) ? "chi_no" : "nhs_no";
            userName = login;
            password = pwd;
            v_login = new VISIONLOGINCOMLib.VisionLoginClass();
            filing = new VVFILINGLib.VisionFilingObjectClass();
            VISIONLOGINCOMLib.VisionLoginResultConstants result = v_login.Login();
            return result == VISIONLOGINCOMLib.VisionLoginResultConstants.VisionLoginResultSuccess;
        }

        /// <summary>
        /// Registers the named window message and sends it top-down; the id arrives through the ref
        /// argument, so 0 comes back if nothing fills it in, and the send's own return value is
        /// ignored.
        /// </summary>
        public int GetCurrentPatientId()
        {
            int message_id = v_login.RegisterWindowMessage("INPS_E9F03C60B2FD11d388B400C04FC19B17_15");
            int patient_id = 0;
            v_login.SendMessageToApp(1, message_id, 0, 0, ref patient_id, VISIONLOGINCOMLib.VisionAppOrder.VisionAppOrderTopDown);

            return patient_id;
        }

        /// <summary>
        /// Returns true only for OPENED; LOCKED also sets a message for the user, and every other
        /// result gives false with an empty error.
        /// </summary>
        private bool OpenConsultation(int patient_id, string consultation_type, string date, int clinician, string duration, out string error)
        {
            VVFILINGLib.VvConsultationReturnCodes res = filing.OpenConsultation(patient_id, consultation_type, date, clinician, duration, 0);

            if (res == VVFILINGLib.VvConsultationReturnCodes.VVFILING_CONSULTATIONS_STATUS_LOCKED) error = "Patient is locked, please unlock the patient and retry.";
            else error = "";
            return res == VVFILINGLib.VvConsultationReturnCodes.VVFILING_CONSULTATIONS_STATUS_OPENED;
        }

        /// <summary>
        /// Uses the same message pattern as GetCurrentPatientId with another message name and
        /// bottom-up order; it succeeds only when the send returns 1 and the id is positive, so an
        /// id of 0 gives false even when the result is 1.
        /// </summary>
        public bool GetCurrentConsultation(out int consultation_id)
        {
            int message_id = v_login.RegisterWindowMessage("INPS_E9F03C60B2FD11d388B400C04FC19B17_17");
            consultation_id = 0;
            int result = v_login.SendMessageToApp(1, message_id, 0, 0, ref consultation_id, VISIONLOGINCOMLib.VisionAppOrder.VisionAppOrderBottomUp);

            return result == 1 && consultation_id > 0;
        }

        /// <summary>
        /// Runs two independent queries, each taking the newest audit-flagged row by eventdate and
        /// returning it as value|eventdate, for example a height of 172 becomes "172|" followed by
        /// its date. If one query fails, the other still runs, and error keeps the message of the
        /// last failure. Returns true when at least one value was found, so true can come with a
        /// non-empty error.
        /// </summary>
        public bool GetPatientHeightWeight(int patient_id, out string height, out string weight, out string error)
        {
            height = "?";
            weight = "?";
            if (OpenConnection())
            {
                error = "";
                try
                {
                    string query = "SELECT TOP 1 heightcm, eventdate FROM height WHERE auditflag = 1 AND master_id = '" + patient_id.ToString() + "' ORDER BY eventdate DESC";
                    DataSet ds = new DataSet();
                    OleDbDataAdapter dataAdapter = new OleDbDataAdapter(query, con);
                    dataAdapter.Fill(ds);
                    DataTable dt = ds.Tables[0];
                    // TOP 1 limits this loop to one pass at most; with no row, height stays "?".
                    foreach (DataRow dr in dt.Rows)
                    {
                        height = dr["heightcm"].ToString() + "|" + dr["eventdate"].ToString();
                    }
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                }
                try
                {
                    string query = "SELECT TOP 1 weightkg, eventdate FROM weight WHERE auditflag = 1 AND master_id = '" + patient_id.ToString() + "' ORDER BY eventdate DESC";
                    DataSet ds = new DataSet();
                    OleDbDataAdapter dataAdapter = new OleDbDataAdapter(query, con);
                    dataAdapter.Fill(ds);
                    DataTable dt = ds.Tables[0];
                    foreach (DataRow dr in dt.Rows)
                    {
                        weight = dr["weightkg"].ToString() + "|" + dr["eventdate"].ToString();
                    }
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                }
                if (height != "?" || weight != "?")
                {
                    return true;
                }
                else return false;
            }
            // Reached only when OpenConnection fails; both outputs stay "?".
            error = "Couldn't connect to the DB!";
            return false;
        }

        /// <summary>
        /// The select list names id_field, so nhs_no receives the chi_no value when Login chose
        /// that column.
        /// </summary>
        public bool GetPatientByID(int patient_id, out string first_name, out string last_name, out string gender, out string dob, out string nhs_no, out string error)
        {
            first_name = "?";
            last_name = "?";
            gender = "?";
            dob = "?";
            nhs_no = "?";
            if (OpenConnection())
            {
                error = "";
                try
                {
                    char charToTrim = '\0';
                    nhs_no = nhs_no.Replace(charToTrim, ' ').Trim();

                    // Gender comes from the database function dbo.SEX applied to the sex column,
                    // not from the raw column.
                    string query = "SELECT forename1, surname, dbo.SEX(sex) AS sex, dob, " + id_field + " FROM patient where auditflag=1 and entity_id = '" + patient_id.ToString() + "'";

                    DataSet ds = new DataSet();
                    OleDbDataAdapter dataAdapter = new OleDbDataAdapter(query, con);
                    dataAdapter.Fill(ds);
                    DataTable dt = ds.Tables[0];
                    // When several rows match, the values of the last row are kept.
                    foreach (DataRow dr in dt.Rows)
                    {
                        first_name = dr["forename1"].ToString();
                        last_name = dr["surname"].ToString();
                        gender = dr["sex"].ToString();
                        dob = dr["dob"].ToString();
                        nhs_no = dr[id_field].ToString();
                    }

                    // This returns true even when no row matched, and every output then stays "?".
                    // A failure in the query returns false with its message as the error.
                    return true;
                }
                catch (Exception ex) { error = ex.Message; return false; }
            }
            error = "Couldn't connect to the DB!";
            return false;
        }

        /// <summary>
        /// Patient_id stays -1 when no row matches, but the method still returns true, so callers
        /// must test for -1.
        /// </summary>
        public bool GetPatientByNhsNumber(string nhs_no, out int patient_id, out string first_name, out string last_name, out string gender, out string dob, out string error)
        {
            error = "";
            first_name = "?";
            last_name = "?";
            gender = "?";
            dob = "?";
            patient_id = -1;
            if (OpenConnection())
            {
                error = "";
                try
                {
                    char charToTrim = '\0';
                    // For example " ab123" followed by a null character becomes "AB123", which is
                    // then matched exactly against the id_field column through a positional OLE DB
                    // parameter.
                    nhs_no = nhs_no.Replace(charToTrim, ' ').Trim().ToUpper();

                    string query = "SELECT forename1, surname, dbo.SEX(sex) AS sex, dob, entity_id FROM patient where auditflag=1 and " + id_field + " = ?";

                    DataSet ds = new DataSet();
                    OleDbCommand command = new OleDbCommand(query, con);
                    command.Parameters.AddWithValue("?", nhs_no);
                    OleDbDataAdapter dataAdapter = new OleDbDataAdapter(command);
                    dataAdapter.Fill(ds);
                    DataTable dt = ds.Tables[0];
                    foreach (DataRow dr in dt.Rows)
                    {
                        first_name = dr["forename1"].ToString();
                        last_name = dr["surname"].ToString();
                        gender = dr["sex"].ToString();
                        dob = dr["dob"].ToString();
                        // Int32.Parse throws on a non-numeric entity_id, and the catch turns that
                        // into false with the exception message.
                        patient_id = Int32.Parse(dr["entity_id"].ToString());
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                    return false;
                }
            }
            error = "Couldn't connect to the DB!";
            return false;
        }

        /// <summary>
        /// Fills the [[ConsultationID]] placeholder with -1 and [[Filename]] with filename, then
        /// passes the XML to the filing object.
        /// </summary>
        public int FileAttachment(string xml, string filename, out string error)
        {
            error = "";
            try
            {
                int consultationId = -1;

                xml = xml.Replace("[[ConsultationID]]", consultationId.ToString());
                xml = xml.Replace("[[Filename]]", filename);
                string outError;

                // Make request to file
                VVFILINGLib.VvFilingResultConstants res = filing.File(xml, out outError);

                // Result codes are success 1, failed 2, patient locked 3 and too large 4; any
                // other result gives -1. Error holds only exception messages, so a -1 with an
                // empty error means an unmapped filing result.
                switch (res)
                {
                    case VVFILINGLib.VvFilingResultConstants.VVFILING_RESULT_SUCCESS:
                        return 1;
                    case VVFILINGLib.VvFilingResultConstants.VVFILING_RESULT_EXCEEDSMAXIMUMSIZE:
                        return 4;
                    case VVFILINGLib.VvFilingResultConstants.VVFILING_RESULT_FAILED:
                        return 2;
                    case VVFILINGLib.VvFilingResultConstants.VVFILING_RESULT_PATIENTLOCKED:
                        return 3;
                    default:
                        return -1;
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return -1;
            }
        }

        /// <summary>
        /// Upper-cases search_text and matches it as a prefix against the identifier, the forename
        /// and the surname, for example "smi" becomes the pattern "SMI%". A patient found by more
        /// than one branch of the UNION ALL appears once, because the outer DISTINCT collapses the
        /// repeats.
        /// </summary>
        public void FindPatient(string search_text, out string patientsList)
        {
            patientsList = "";
            if (OpenConnection())
            {
                // A failed connection or any exception reports nothing to the caller, and
                // patientsList keeps whatever was built before the failure.
                try
                {
                    search_text = search_text.ToUpper();
                    string pattern = search_text + "%";

                    string query = "SELECT DISTINCT entity_id, forename1, surname, dbo.SEX(sex) AS sex, dob, " + id_field + " FROM (";
                    query += "SELECT entity_id, forename1, surname, sex, dob, " + id_field + " FROM patient where auditflag=1 and " + id_field + " LIKE ?\n";
                    query += "UNION ALL\n";
                    query += "SELECT entity_id, forename1, surname, sex, dob, " + id_field + " FROM patient where auditflag=1 and forename1 LIKE ?\n";
                    query += "UNION ALL\n";
                    query += "SELECT entity_id, forename1, surname, sex, dob, " + id_field + " FROM patient where auditflag=1 and surname LIKE ?\n";
                    query += ") AS U";

                    DataSet ds = new DataSet();
                    OleDbCommand command = new OleDbCommand(query, con);
                    // OLE DB binds "?" by position, so these three calls must match the three
                    // placeholders in count and order.
                    command.Parameters.AddWithValue("?", pattern);
                    command.Parameters.AddWithValue("?", pattern);
                    command.Parameters.AddWithValue("?", pattern);
                    OleDbDataAdapter dataAdapter = new OleDbDataAdapter(command);
                    dataAdapter.Fill(ds);
                    DataTable dt = ds.Tables[0];

                    int counter = 0;
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Patients are joined with "~" and their fields with ",", for example two
                        // matches give "id,first,last,sex,dob,idno~id,first,...".
                        if (counter > 0) patientsList += "~";

                        patientsList += (
                            dr["entity_id"].ToString() + "," + 
                            dr["forename1"].ToString() + "," +
                            dr["surname"].ToString() + "," +
                            dr["sex"].ToString() + "," +
                            dr["dob"].ToString() + "," +
                            dr[id_field].ToString()
                        );

                        counter++;
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Builds the connection string for the VisOLEDB provider from the stored credentials, with
        /// data source P: and Location 1. Every failure returns false instead of throwing.
        /// </summary>
        private bool OpenConnection()
        {
            try
            {
                // Make SQL connection
                OleDbConnectionStringBuilder builder = new OleDbConnectionStringBuilder();
                builder.Provider = "VisOLEDB";
                builder.DataSource = "P:";
                builder["User ID"] = userName;
                builder["Password"] = password;
                builder["Location"] = "1";
                string connectionString = builder.ConnectionString;
                // Each call replaces con with a new connection, closing the one before it, so at
                // most one is open and Disconnect closes it.
                Disconnect();
                con = new OleDbConnection(connectionString);
                // A new OleDbConnection starts closed, so the result of Open decides the return
                // value.
                if (con.State != ConnectionState.Open)
                {
                    try
                    {
                        con.Open();
                        return true;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception)
            {
                // Failed
                return false;
            }
        }

        /// <summary>
        /// Any exception from Close is ignored, including when no connection exists yet, so a call
        /// before any query or a second call does nothing.
        /// </summary>
        public void Disconnect()
        {
            try { con.Close(); }
            catch { }
        }

    }

    /// <summary>
    /// COM clients bind each method by these dispatch IDs, so a changed or reused ID breaks
    /// late-bound callers that depend on it.
    /// </summary>
    [Guid("02702629-BC67-4962-A0F0-E03764236875")]
    public interface LCWrapper_Interface
    {
        [DispId(1)]
        bool Login(string login, string pwd, bool useChi);
        [DispId(2)]
        int GetCurrentPatientId();
        [DispId(3)]
        bool GetPatientByID(int patient_id, out string first_name, out string last_name, out string gender, out string dob, out string nhs_no, out string error);
        [DispId(4)]
        int FileAttachment(string xml, string filename, out string error);
        [DispId(5)]
        void FindPatient(string search_text, out string patientsList);
        [DispId(6)]
        void Disconnect();
        [DispId(7)]
        bool GetPatientByNhsNumber(string nhs_no, out int patient_id, out string first_name, out string last_name, out string gender, out string dob, out string error);
        [DispId(8)]
        bool GetPatientHeightWeight(int patient_id, out string height, out string weight, out string error);
    }

    /// <summary>
    /// The events that COM clients can sink. LCWrapper raises none.
    /// </summary>
    [Guid("8E0A63F5-2C1B-4D7E-9F36-5B0C7A41D2E8")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface LCWrapper_Events
    {
    }

}
