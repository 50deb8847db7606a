/// <summary>
/// Holds the app version string and the service endpoint templates, each with a {0} slot for the
/// path. BaseServiceUrl starts as the production template and can be reassigned at run time.
/// </summary>
public static class GulpReplaced
{
    public const string VersionBase = "5.0.10a";
    public const string PROD_ENDPOINT = "https://api.example/MediDrive5/{0}";
    public const string TEST_ENDPOINT = "https://api-test.example/MediDrive5/{0}";
    public const string DEV_ENDPOINT = "https://api-dev.example/MediDrive5/{0}";
    public const string LOCAL_ENDPOINT = "https://10.0.2.2/MediDrive5/{0}";

    public static string BaseServiceUrl = PROD_ENDPOINT;
}
