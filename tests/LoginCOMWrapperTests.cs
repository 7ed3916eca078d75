/*
 * Exercises LCWrapper in-process, signing in afresh for each test. Results are checked through
 * return values and out parameters, and database failures through the error text. The GP
 * application and the filing output are played through environment variables, which tests set and
 * then clear in finally blocks so that later tests see them unset.
 */
using LoginCOMWrapper;

namespace Tests;

/// <summary>LCWrapper in-process, against the stand-in practice database that setup-db.sh loads.</summary>
public class LoginCOMWrapperTests
{
    /// <summary>
    /// Login is asserted true even for a wrong password. A bad password shows up only on later
    /// database calls, as WrongPasswordCannotReachTheDatabase checks.
    /// </summary>
    static LCWrapper SignedIn(string password = "vision", bool useChi = false)
    {
        var wrapper = new LCWrapper();
        Assert.True(wrapper.Login("vision", password, useChi));
        return wrapper;
    }

    [Fact]
    public void FindPatientMatchesTheStartOfNumberForenameOrSurname()
    {
        var wrapper = SignedIn();

        wrapper.FindPatient("smi", out string patients);

        // Records are split on '~' and fields on ','. Sorting by id makes the check independent of
        // the order in which rows come back.
        string[][] records = patients.Split('~').Select(record => record.Split(',')).OrderBy(fields => fields[0]).ToArray();
        Assert.Equal(["1001", "1002", "1003"], records.Select(fields => fields[0]));
        // Field 4, the date of birth, is skipped here and compared below as a DateTime, so its
        // text format does not matter. Forename SMITH and surname SMITHSON both start with "smi".
        Assert.Equal(["1003", "SMITH", "SMITHSON", "M", "TR0001003"], records[2].Where((_, i) => i != 4));
        Assert.Equal(new DateTime(1990, 7, 21), DateTime.Parse(records[2][4]));
        // Lower-case "tr0" finding TR0001003 shows that number matching ignores case.
        wrapper.FindPatient("tr0", out patients);
        Assert.StartsWith("1003,", patients);
    }

    [Fact]
    public void GetPatientByNhsNumberTrimsNulsAndIgnoresCase()
    {
        var wrapper = SignedIn();

        // Trailing NUL characters and lower case in the number still find patient 1003.
        Assert.True(wrapper.GetPatientByNhsNumber("tr0001003\0\0", out int id, out string first, out string last, out string gender, out _, out _));
        Assert.Equal((1003, "SMITH", "SMITHSON", "M"), (id, first, last, gender));
        // An unknown number still returns true, but with id -1.
        Assert.True(wrapper.GetPatientByNhsNumber("0000000000", out id, out _, out _, out _, out _, out _));
        Assert.Equal(-1, id);
    }

    [Fact]
    public void GetPatientByIdGivesTheNhsOrChiNumber()
    {
        Assert.True(SignedIn().GetPatientByID(1001, out string first, out string last, out string gender, out string dob, out string number, out _));
        Assert.Equal(("JOHN", "SMITH", "M", new DateTime(1962, 11, 5), "4857773456"), (first, last, gender, DateTime.Parse(dob), number));

        // With useChi the same patient's number comes back as the CHI number 0511621234 instead of
        // the NHS number 4857773456.
        SignedIn(useChi: true).GetPatientByID(1001, out _, out _, out _, out _, out number, out _);
        Assert.Equal("0511621234", number);
    }

    [Fact]
    public void HeightAndWeightAreTheLatestAuditedReadings()
    {
        var wrapper = SignedIn();

        Assert.True(wrapper.GetPatientHeightWeight(1001, out string height, out string weight, out _));
        // Each reading comes as "value|date", so it is split on '|' and both parts are parsed.
        Assert.Equal((177.5m, new DateTime(2023, 9, 18)), (decimal.Parse(height.Split('|')[0]), DateTime.Parse(height.Split('|')[1])));
        Assert.Equal(82.4m, decimal.Parse(weight.Split('|')[0]));
        // A patient with no readings gives false, with "?" for both values.
        Assert.False(wrapper.GetPatientHeightWeight(1002, out height, out weight, out _));
        Assert.Equal(("?", "?"), (height, weight));
    }

    [Fact]
    public void WrongPasswordCannotReachTheDatabase()
    {
        var wrapper = SignedIn(password: "wrong");

        // With a bad password each lookup returns false with the same connection error text.
        // FindPatient gives an empty string rather than throwing.
        Assert.False(wrapper.GetPatientByID(1001, out _, out _, out _, out _, out _, out string byId));
        Assert.False(wrapper.GetPatientByNhsNumber("4857773456", out _, out _, out _, out _, out _, out string byNumber));
        Assert.False(wrapper.GetPatientHeightWeight(1001, out _, out _, out string heightWeight));
        Assert.All([byId, byNumber, heightWeight], error => Assert.Equal("Couldn't connect to the DB!", error));
        wrapper.FindPatient("smi", out string patients);
        Assert.Equal("", patients);
    }

    [Fact]
    public void EachCallClosesTheConnectionBeforeIt()
    {
        // Disconnect on a wrapper that never signed in must not throw.
        new LCWrapper().Disconnect();
        var wrapper = SignedIn();
        string patients = "";

        // More calls than the server takes connections (100 by default).
        for (int call = 0; call < 110; call++) wrapper.FindPatient("smi", out patients);
        Assert.NotEqual("", patients);
        // A call after Disconnect still returns patients, so the wrapper is expected to connect
        // again when needed.
        wrapper.Disconnect();
        wrapper.FindPatient("smi", out patients);
        Assert.NotEqual("", patients);
    }

    [Fact]
    public void CurrentPatientAndConsultationComeFromTheGpApplication()
    {
        var wrapper = SignedIn();
        Assert.Equal(0, wrapper.GetCurrentPatientId());
        Assert.False(wrapper.GetCurrentConsultation(out _));

        Environment.SetEnvironmentVariable("GP_PATIENT_ID", "1001");
        Environment.SetEnvironmentVariable("GP_CONSULTATION_ID", "55");
        try
        {
            Assert.Equal(1001, wrapper.GetCurrentPatientId());
            Assert.True(wrapper.GetCurrentConsultation(out int consultation));
            Assert.Equal(55, consultation);
        }
        finally
        {
            Environment.SetEnvironmentVariable("GP_PATIENT_ID", null);
            Environment.SetEnvironmentVariable("GP_CONSULTATION_ID", null);
        }
    }

    [Fact]
    public void FileAttachmentFillsInAndFilesTheXml()
    {
        var wrapper = SignedIn();
        string filed = Path.GetTempFileName();
        Environment.SetEnvironmentVariable("GP_FILING_OUT", filed);
        try
        {
            // The [[ConsultationID]] and [[Filename]] placeholders are filled in before filing.
            // With no open consultation the id becomes -1.
            Assert.Equal(1, wrapper.FileAttachment("<Filing consultation=\"[[ConsultationID]]\" file=\"[[Filename]]\" />", "ecg.pdf", out _));
            Assert.Equal("<Filing consultation=\"-1\" file=\"ecg.pdf\" />", File.ReadAllText(filed));
            // Malformed XML fails in the filing library, and the wrapper returns 2 for it, against
            // 1 for success.
            Assert.Equal(2, wrapper.FileAttachment("<Filing>", "ecg.pdf", out _));
        }
        finally
        {
            Environment.SetEnvironmentVariable("GP_FILING_OUT", null);
        }
    }
}
