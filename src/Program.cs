/*
 * Repeats a text menu that reads an operation name and passes control to a new Employee's Insert,
 * Update, Delete or Search method; an unrecognized name runs nothing. After each pass it asks
 * whether to repeat.
 */
using System;

namespace EmployeeDetails
{
    class Program
    {
        static void Main(string[] args)
        {
            string yesOrNo;
            do
            {


                Console.WriteLine("Choose the option to be performed...\n-> Insert\n-> Update\n-> Delete\n-> Search");


            // ToLower lets "Insert" or "SEARCH" match, and a null line at end of input throws
            // here.
            string option = Console.ReadLine().ToLower();
            Console.WriteLine("------------------------------------------------------------");
            Employee emp = new Employee();
            if (option == "insert")
            {


                emp.Insert();


            }

            else if (option == "update")
            {

                  
                emp.Update();

            }

            else if (option == "delete")
            {

               
                emp.Delete();

            }

            else if (option=="search")
            {


                emp.Search();
            }

            Console.WriteLine("====================================================");
            Console.WriteLine("Do you want to repeat this program...\nWrite(Yes)");
            // Only "yes", in any letter case, repeats the loop; "y" or any other answer ends the
            // program.
            yesOrNo = Console.ReadLine().ToLower();
            Console.WriteLine("====================================================");
            } while (yesOrNo == "yes");

        }
    }
}
