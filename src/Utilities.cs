namespace EmployeeDetails
{
    class Utilities
    {
        /// <summary>
        /// Integrated security signs in with the Windows account running the tool. No password is
        /// stored. The environment variable TRAINING_DB_CONNECTION, when set, overrides this default.
        /// </summary>
        public string cns = System.Environment.GetEnvironmentVariable("TRAINING_DB_CONNECTION") ?? "data source=sqlserver.example;initial catalog=Training_DB;integrated security=sspi";
    }
}
