-- FitnessTime database schema for SQLite, with the rows the program needs to start.
CREATE TABLE Aerobics (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    JoiningDate datetime NOT NULL,
    Uid int NOT NULL REFERENCES Users(Id) ON DELETE CASCADE
);
CREATE TABLE Appointments (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Time nvarchar,
    Date datetime NOT NULL,
    Summary nvarchar,
    Details nvarchar,
    Cid int NOT NULL REFERENCES Users(Id) ON DELETE CASCADE,
    Nid int NOT NULL REFERENCES Users(Id) ON DELETE CASCADE
);
CREATE TABLE AppointmentRequests (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Uid int NOT NULL REFERENCES Users(Id) ON DELETE CASCADE,
    Details nvarchar,
    Date datetime NOT NULL
);
CREATE TABLE Cardios (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    JoiningDate datetime NOT NULL,
    Uid int NOT NULL REFERENCES Users(Id) ON DELETE CASCADE
);
CREATE TABLE Equipments (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name nvarchar,
    Details nvarchar,
    PurchaseDate datetime NOT NULL,
    Price int NOT NULL
);
CREATE TABLE Expenses (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Type nvarchar,
    Amount int NOT NULL,
    Date datetime NOT NULL
);
CREATE TABLE Fees (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Admission int NOT NULL,
    Aerobics int NOT NULL,
    Yoga int NOT NULL,
    Physical int NOT NULL,
    Cardio int NOT NULL,
    PremiumRegistration int NOT NULL,
    PremiumMonthly int NOT NULL
);
CREATE TABLE Incomes (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name nvarchar,
    Amount int NOT NULL,
    Date datetime NOT NULL,
    Uid int NOT NULL REFERENCES Users(Id) ON DELETE CASCADE
);
CREATE TABLE News (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Subject nvarchar,
    Details nvarchar,
    "For" nvarchar,
    Date datetime NOT NULL,
    FromId int NOT NULL REFERENCES Users(Id) ON DELETE CASCADE
);
CREATE TABLE Physicals (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    JoiningDate datetime NOT NULL,
    Uid int NOT NULL REFERENCES Users(Id) ON DELETE CASCADE
);
CREATE TABLE Tips (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Details nvarchar,
    Date datetime NOT NULL,
    FromId int NOT NULL REFERENCES Users(Id) ON DELETE CASCADE
);
CREATE TABLE Trainers (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Uid int NOT NULL REFERENCES Users(Id) ON DELETE CASCADE,
    Tid int NOT NULL REFERENCES Users(Id) ON DELETE CASCADE,
    Date datetime NOT NULL
);
CREATE TABLE Users (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name nvarchar,
    Email nvarchar,
    Password nvarchar,
    Address nvarchar,
    PhoneNumber nvarchar,
    Gender nvarchar,
    DateOfJoining datetime NOT NULL,
    Authority nvarchar,
    Type nvarchar,
    Status nvarchar,
    Picture nvarchar
);
CREATE TABLE WeightProgresses (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Weight real NOT NULL,
    Date datetime NOT NULL,
    Uid int NOT NULL REFERENCES Users(Id) ON DELETE CASCADE
);
CREATE TABLE Yogas (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    JoiningDate datetime NOT NULL,
    Uid int NOT NULL REFERENCES Users(Id) ON DELETE CASCADE
);
INSERT INTO Fees (Id, Admission, Aerobics, Yoga, Physical, Cardio, PremiumRegistration, PremiumMonthly)
VALUES (1, 1000, 500, 500, 500, 500, 2000, 3000);
INSERT INTO Users (Name, Email, Password, Address, PhoneNumber, Gender, DateOfJoining, Authority, Type, Status, Picture)
VALUES ('Gym Admin', 'admin@fitnesstime.local', 'admin12345', 'Not Specified', '03001234567', 'Not Specified', '2026-01-01 00:00:00', 'Admin', 'Admin', 'Active', 'Default.png');
