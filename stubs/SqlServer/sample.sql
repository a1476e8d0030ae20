-- Sample database for the SQL Server stand-in: members, their payments, and the stored procedure
-- that ExcelApp.UpdateRebon runs (FSP_HentMedlemmerTilKontingentBeregning).
CREATE TABLE Members (
    MemberId INT PRIMARY KEY,
    Name NVARCHAR(100),
    City NVARCHAR(50),
    Joined DATE,
    Fee DECIMAL(10,2),
    Active BIT
);
INSERT INTO Members VALUES (1, 'Anna Holm', 'Aarhus', '20120301', 450.00, 1);
INSERT INTO Members VALUES (2, 'Bo Jensen', 'Odense', '20130615', 450.00, 1);
INSERT INTO Members VALUES (3, 'Carl O''Neil', 'Aarhus', '2014-01-20', 300.50, 0);
INSERT INTO Members VALUES (4, 'Dorte Lund', 'Aalborg', '2015-05-02', 600.00, 1);
INSERT INTO Members VALUES (5, 'Erik Berg', 'Odense', '2016-02-11', 300.50, 1);
INSERT INTO Members VALUES (6, 'Frida Kjaer', NULL, '2016-09-30', 450.00, 0);

CREATE TABLE Payments (
    PaymentId INT PRIMARY KEY,
    MemberId INT,
    Paid DATE,
    Amount DECIMAL(10,2)
);
INSERT INTO Payments VALUES (1, 1, '20150110', 450.00);
INSERT INTO Payments VALUES (2, 1, '20160112', 450.00);
INSERT INTO Payments VALUES (3, 2, '20150301', 225.00);
INSERT INTO Payments VALUES (4, 2, '20150901', 225.00);
INSERT INTO Payments VALUES (5, 3, '20150201', 300.50);
INSERT INTO Payments VALUES (6, 4, '20150601', 600.00);
INSERT INTO Payments VALUES (7, 5, '20160301', 300.50);
INSERT INTO Payments VALUES (8, 5, '20160401', 100.00);

-- Members who had joined by @Koerselsdato with what they have paid until then;
-- @PeriodeValg 0 takes every member, 1 only the active ones.
CREATE PROCEDURE FSP_HentMedlemmerTilKontingentBeregning @Koerselsdato DATE, @PeriodeValg INT AS
SELECT m.MemberId, m.Name, m.Joined, m.Fee, SUM(p.Amount) AS PaidTotal
FROM Members m LEFT JOIN Payments p ON p.MemberId = m.MemberId AND p.Paid <= @Koerselsdato
WHERE m.Joined <= @Koerselsdato AND (@PeriodeValg = 0 OR m.Active = 1)
GROUP BY m.MemberId, m.Name, m.Joined, m.Fee
ORDER BY m.MemberId;
