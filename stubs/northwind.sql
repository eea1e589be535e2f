CREATE TABLE Employees (EmployeeID INTEGER PRIMARY KEY, FirstName TEXT, LastName TEXT);
INSERT INTO Employees VALUES (1, 'Nancy', 'Davolio'), (2, 'Andrew', 'Fuller'), (3, 'Janet', 'Leverling');
CREATE TABLE Products (ProductID INTEGER PRIMARY KEY, ProductName TEXT);
INSERT INTO Products VALUES (1, 'Chai'), (2, 'Chang'), (3, 'Aniseed Syrup');
CREATE TABLE Orders (OrderID INTEGER PRIMARY KEY, CustomerID TEXT);
INSERT INTO Orders VALUES (10643, 'ALFKI'), (10692, 'ALFKI'), (10248, 'VINET');
CREATE TABLE [Order Details] (OrderID INTEGER, ProductID INTEGER, Quantity INTEGER);
INSERT INTO [Order Details] VALUES (10643, 1, 10), (10643, 2, 20), (10692, 1, 5), (10248, 3, 12);
CREATE TABLE Procedures (Name TEXT PRIMARY KEY, Body TEXT);
INSERT INTO Procedures VALUES ('CustOrderHist', 'SELECT ProductName, SUM(Quantity) AS Total
FROM Products JOIN [Order Details] USING (ProductID) JOIN Orders USING (OrderID)
WHERE CustomerID = @CustomerID GROUP BY ProductName');
