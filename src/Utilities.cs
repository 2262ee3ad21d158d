namespace EmployeeDetails
{
    class Utilities
    {
        /// <summary>
        /// Integrated security signs in with the Windows account running the tool. No password is
        /// stored.
        /// </summary>
        public string cns = "data source=sqlserver.example;initial catalog=Training_DB;integrated security=sspi";
    }
}
