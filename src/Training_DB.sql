-- Schema of Training_DB: the Employee table and the five procedures that Employee.cs calls.
-- Run it inside an existing database Training_DB.
CREATE TABLE Employee (
    Eid int PRIMARY KEY,
    Fname varchar(40),
    Lname varchar(40),
    Age int NOT NULL,
    Salary int NOT NULL,
    Dept varchar(40),
    DOJ date
)
GO
CREATE PROCEDURE insertEmp @Eid int, @Fname varchar(40), @Lname varchar(40), @Age int, @Salary int, @Dept varchar(40), @DOJ varchar(40)
AS
INSERT INTO Employee (Eid, Fname, Lname, Age, Salary, Dept, DOJ) VALUES (@Eid, @Fname, @Lname, @Age, @Salary, @Dept, @DOJ)
GO
CREATE PROCEDURE modifyEmp @Eid int, @Fname varchar(40), @Lname varchar(40), @Age int, @Salary int, @Dept varchar(40), @DOJ varchar(40)
AS
UPDATE Employee SET Fname = @Fname, Lname = @Lname, Age = @Age, Salary = @Salary, Dept = @Dept, DOJ = @DOJ WHERE Eid = @Eid
GO
CREATE PROCEDURE deleteEmp @Eid int
AS
DELETE FROM Employee WHERE Eid = @Eid
GO
CREATE PROCEDURE DisplayAllEmp @Eid int = 0
AS
SELECT Eid, Fname, Lname, Age, Salary, Dept, DOJ FROM Employee
GO
CREATE PROCEDURE DisplaySingleEmp @Eid int
AS
SELECT Eid, Fname, Lname, Age, Salary, Dept, DOJ FROM Employee WHERE Eid = @Eid
GO
