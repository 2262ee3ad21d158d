/*
 * Runs console-driven insert, update, delete and lookup operations on employee records through SQL
 * Server stored procedures. Each public method of Employee first reads its inputs from the
 * console. It then opens its own connection from the string in Utilities.cns, binds the inputs as
 * typed parameters and executes one procedure. No state is kept between calls, so the methods can
 * be invoked in any order. A SqlException is printed rather than rethrown, while other exceptions,
 * such as input that cannot be parsed as an integer, escape to the caller.
 */
using System;
using System.Data.SqlClient;
using System.Data;

namespace EmployeeDetails
{
    public class Employee
    {
        /// <summary>
        /// Reads all seven fields before any database object is created, so a bad ID, age or salary
        /// ends the method before a connection exists.
        /// </summary>
        public void Insert()
        {
            Console.Write("Enter Employee ID : ");
            // int.Parse throws on non-numeric text, on values outside the Int32 range such as
            // 3000000000, and on a null line at end of input. Update and Delete use
            // Convert.ToInt32, which turns a null line into 0 but still throws on bad text.
            int eid = int.Parse(Console.ReadLine());

            Console.Write("Enter First Name : ");
            string fname = Console.ReadLine();

            Console.Write("Enter Last Name : ");
            string lname = Console.ReadLine();

            Console.Write("Enter Age : ");
            int age = int.Parse(Console.ReadLine());

            Console.Write("Enter Salary : ");
            int slr = int.Parse(Console.ReadLine());

            Console.Write("Enter Department : ");
            string dept = Console.ReadLine();

            Console.Write("Enter Date of Joining : ");
            // The joining date stays a raw string and is sent as VarChar; no date parsing or
            // format check happens in this method.
            string doj = Console.ReadLine();

            Utilities uty = new Utilities();
            // The using blocks dispose the command and the connection even when an exception other
            // than SqlException leaves the method.
            using (SqlConnection con=new SqlConnection(uty.cns))
            {
                using (SqlCommand cmd=new SqlCommand("insertEmp", con))
                {
                    try
                    {
                        // With StoredProcedure set, the command text "insertEmp" is taken as the
                        // name of the procedure to call rather than as a SQL statement.
                        cmd.CommandType = CommandType.StoredProcedure;

                        SqlParameter param = new SqlParameter("@Eid", SqlDbType.Int);
                        param.Value = eid;

                        // The text parameters declare a size of 40, and no length check is made on
                        // the typed input before it is bound.
                        SqlParameter param1 = new SqlParameter("@Fname", SqlDbType.VarChar, 40);
                        param1.Value = fname;

                        SqlParameter param2 = new SqlParameter("@Lname", SqlDbType.VarChar, 40);
                        param2.Value = lname;

                        SqlParameter param3 = new SqlParameter("@Age", SqlDbType.Int);
                        param3.Value = age;

                        SqlParameter param4 = new SqlParameter("@Salary", SqlDbType.Int);
                        param4.Value = slr;

                        SqlParameter param5 = new SqlParameter("@Dept", SqlDbType.VarChar, 40);
                        param5.Value = dept;

                        SqlParameter param6 = new SqlParameter("@DOJ", SqlDbType.VarChar, 40);
                        param6.Value = doj;

                        // With a stored procedure, parameters are matched by name, so each name
                        // such as @Eid must agree with a parameter the procedure declares.
                        cmd.Parameters.Add(param);
                        cmd.Parameters.Add(param1);
                        cmd.Parameters.Add(param2);
                        cmd.Parameters.Add(param3);
                        cmd.Parameters.Add(param4);
                        cmd.Parameters.Add(param5);
                        cmd.Parameters.Add(param6);

                        // The connection is opened only after every parameter is bound, so it
                        // stays open just for the single execution.
                        con.Open();
                        // ExecuteNonQuery returns the affected row count, or -1 when the procedure
                        // runs with SET NOCOUNT ON, so the printed number depends on the
                        // procedure.
                        int rows = cmd.ExecuteNonQuery();

                        Console.WriteLine(string.Format("{0} Employee Detail Inserted...", rows));
                    }
                    catch (SqlException se)
                    {
                        // Only server-side failures, such as a rejected insert, are caught here;
                        // the message is printed and the method returns normally.
                        Console.WriteLine(se.Message);
                    }
                    finally
                    {
                        // Closes the connection before the using block disposes it. The State
                        // check skips Close when Open itself failed.
                        if (con.State == ConnectionState.Open)
                            con.Close();
                    }
                }
            }


        }
        /// <summary>
        /// Sends the same seven fields as Insert to a different procedure, keyed by the ID the user
        /// says already exists.
        /// </summary>
        public void Update()
        {
            Console.Write("Enter existing Employee ID : ");
            int eid = Convert.ToInt32(Console.ReadLine());

            Console.Write("Enter First Name : ");
            string fname = Console.ReadLine();

            Console.Write("Enter Last Name : ");
            string lname = Console.ReadLine();

            Console.Write("Enter Age : ");
            int age = Convert.ToInt32(Console.ReadLine());

            Console.Write("Enter Salary : ");
            int slr = Convert.ToInt32(Console.ReadLine());

            Console.Write("Enter Department : ");
            string dept = Console.ReadLine();

            Console.Write("Enter Date of Joining : ");
            string doj = Console.ReadLine();

            Utilities uty = new Utilities();
            using (SqlConnection con = new SqlConnection(uty.cns))
            {
                // modifyEmp is given the same parameter names, types and sizes as insertEmp, so a
                // change to a column size has to be made in both methods.
                using (SqlCommand cmd = new SqlCommand("modifyEmp", con))
                {
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;

                        SqlParameter param = new SqlParameter("@Eid", SqlDbType.Int);
                        param.Value = eid;

                        SqlParameter param1 = new SqlParameter("@Fname", SqlDbType.VarChar, 40);
                        param1.Value = fname;

                        SqlParameter param2 = new SqlParameter("@Lname", SqlDbType.VarChar, 40);
                        param2.Value = lname;

                        SqlParameter param3 = new SqlParameter("@Age", SqlDbType.Int);
                        param3.Value = age;

                        SqlParameter param4 = new SqlParameter("@Salary", SqlDbType.Int);
                        param4.Value = slr;

                        SqlParameter param5 = new SqlParameter("@Dept", SqlDbType.VarChar, 40);
                        param5.Value = dept;

                        SqlParameter param6 = new SqlParameter("@DOJ", SqlDbType.VarChar, 40);
                        param6.Value = doj;

                        cmd.Parameters.Add(param);
                        cmd.Parameters.Add(param1);
                        cmd.Parameters.Add(param2);
                        cmd.Parameters.Add(param3);
                        cmd.Parameters.Add(param4);
                        cmd.Parameters.Add(param5);
                        cmd.Parameters.Add(param6);


                        con.Open();
                        int rows = cmd.ExecuteNonQuery();

                        // A count of 0 here can mean no row had the entered ID, as long as the
                        // procedure reports row counts.
                        Console.WriteLine(string.Format("{0} Employee Detail Updated...", rows));
                    }
                    catch (SqlException se)
                    {
                        Console.WriteLine(se.Message);
                    }
                    finally
                    {
                        if (con.State == ConnectionState.Open)
                            con.Close();
                    }
                }
            }
        }
        public void Delete()
        {
            Console.Write("Enter existing Employee ID : ");
            int eid = Convert.ToInt32(Console.ReadLine());

            Utilities uty = new Utilities();
            using (SqlConnection con = new SqlConnection(uty.cns))
            {
                using (SqlCommand cmd = new SqlCommand("deleteEmp", con))
                {
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;

                        SqlParameter param = new SqlParameter("@Eid", SqlDbType.Int);
                        param.Value = eid;

                        cmd.Parameters.Add(param);

                        con.Open();
                        int rows = cmd.ExecuteNonQuery();

                        // Prints the count from ExecuteNonQuery. For example, entering an ID that
                        // matches nothing prints "0 Employee Detail Deleted..." when row counting
                        // is on.
                        Console.WriteLine(string.Format("{0} Employee Detail Deleted...", rows));
                    }
                    catch (SqlException se)
                    {
                        Console.WriteLine(se.Message);
                    }
                    finally
                    {
                        if (con.State == ConnectionState.Open)
                            con.Close();
                    }
                }
            }
        }
        /// <summary>
        /// Chooses between listing every employee and one employee by ID. Both branches print a
        /// tab-separated header, read rows by column name and format each row the same way.
        /// </summary>
        public void Search()
        {
            Console.WriteLine("Choose the option to be performed...\n-> All Records (Write All)\n-> Single Record (Write Single)");

            // ToLower lets "All" or "SINGLE" match. Any other answer skips both branches and
            // returns with nothing printed, and a null line at end of input throws here.
            string choose = Console.ReadLine().ToLower();
            if (choose=="all")
            {
                Console.WriteLine("------------------------------------------------------------");
                Utilities uty = new Utilities();
                using (SqlConnection con = new SqlConnection(uty.cns))
                {
                    using (SqlCommand cmd = new SqlCommand("DisplayAllEmp", con))
                    {
                        try
                        {
                            cmd.CommandType = CommandType.StoredProcedure;
                            // The all-records call still binds @Eid, always with the value 0.
                            SqlParameter param = new SqlParameter("@Eid", SqlDbType.Int);
                            param.Value = 0;

                            cmd.Parameters.Add(param);
                            Console.WriteLine("Eid\tFirst Name\tLast Name\tAge\t\tSalary\t\tDepartment\tDate Of Joining");

                            con.Open();
                            // Columns are read by name, so the result set must contain Eid, Fname,
                            // Lname, Age, Salary, Dept and DOJ.
                            SqlDataReader dr = cmd.ExecuteReader();
                            while (dr.Read())
                            {
                                // Convert.ToInt32 throws InvalidCastException on a DBNull value,
                                // and that exception is not caught. Convert.ToString turns DBNull
                                // into an empty string, so only a null Eid, Age or Salary stops
                                // the listing.
                                int eid1 = Convert.ToInt32(dr["Eid"]);
                                string fname = Convert.ToString(dr["Fname"]);
                                string lname = Convert.ToString(dr["Lname"]);
                                int age = Convert.ToInt32(dr["Age"]);
                                int slr = Convert.ToInt32(dr["Salary"]);
                                string dept = Convert.ToString(dr["Dept"]);
                                string doj = Convert.ToString(dr["DOJ"]);

                                // The tab layout follows the header. A value longer than one tab
                                // stop, such as a long first name, pushes the following columns
                                // right on that row.
                                Console.WriteLine(string.Format("{0}\t{1}\t\t{2}\t\t{3}\t\t{4}\t\t{5}\t\t{6}"
                                    , eid1, fname, lname, age, slr, dept, doj));
                                }
                            // Closing the reader ends the result set before the finally block and
                            // the using blocks release the connection.
                            dr.Close();

                        }
                        catch (SqlException se)
                        {
                            Console.WriteLine(se.Message);
                        }
                        finally
                        {
                            if (con.State == ConnectionState.Closed)
                                con.Close();
                        }
                    }
                }
            }

            // This is a separate if rather than else-if, but choose holds one value, so at most
            // one branch runs.
            if (choose=="single")
            {

                Console.Write("Enter existing Employee ID : ");
                // The ID is read before any connection is made. Non-numeric text throws
                // FormatException here, outside the try.
                int eid = Convert.ToInt32(Console.ReadLine());

                Utilities uty = new Utilities();
                using (SqlConnection con = new SqlConnection(uty.cns))
                {
                    // DisplaySingleEmp receives the entered ID as @Eid. The header is printed
                    // before the query runs, so it appears even if the procedure then fails.
                    using (SqlCommand cmd = new SqlCommand("DisplaySingleEmp", con))
                    {
                        try
                        {
                            cmd.CommandType = CommandType.StoredProcedure;
                            SqlParameter param = new SqlParameter("@Eid", SqlDbType.Int);
                            Console.WriteLine("------------------------------------------------------------");
                            param.Value = eid;

                            cmd.Parameters.Add(param);
                            Console.WriteLine("Eid\tFirst Name\tLast Name\tAge\t\tSalary\t\tDepartment\tDate Of Joining");

                            con.Open();
                            SqlDataReader dr = cmd.ExecuteReader();
                            // A loop is used even for one record. An ID with no match prints only
                            // the header, and every row the procedure returns is printed.
                            while (dr.Read())
                            {
                                int eid1 = Convert.ToInt32(dr["Eid"]);
                                string fname = Convert.ToString(dr["Fname"]);
                                string lname = Convert.ToString(dr["Lname"]);
                                int age = Convert.ToInt32(dr["Age"]);
                                int slr = Convert.ToInt32(dr["Salary"]);
                                string dept = Convert.ToString(dr["Dept"]);
                                string doj = Convert.ToString(dr["DOJ"]);

                                Console.WriteLine(string.Format("{0}\t{1}\t\t{2}\t\t{3}\t\t{4}\t\t{5}\t\t{6}"
                                    , eid1, fname, lname, age, slr, dept, doj));
                                }
                            dr.Close();

                        }
                        catch (SqlException se)
                        {
                            Console.WriteLine(se.Message);
                        }
                        finally
                        {
                            if (con.State == ConnectionState.Closed)
                                con.Close();
                        }

                    }
                }
               
            }
        }
    }
}
