INSERT INTO Employees VALUES (4, 'Nancy'' OR ''1''=''1', 'Quoted');
UPDATE Products SET ProductName = 'Chang''s' WHERE ProductID = 2;
