-- RENVENIA database schema (MariaDB / MySQL). Load into an empty database:
--   mysql -u USER -p DATABASE < db/schema.sql

SET NAMES utf8mb4;

CREATE TABLE Employees (
    IDEmployee         INT          NOT NULL PRIMARY KEY,
    FIO                VARCHAR(150) NOT NULL,
    FIOFull            VARCHAR(255) NOT NULL DEFAULT '',
    LevelOfAccess      SMALLINT     NOT NULL DEFAULT 5,
    PasswordOfEmployee VARCHAR(255) NOT NULL DEFAULT '',
    DateOfRegistration DATETIME     NOT NULL DEFAULT CURRENT_TIMESTAMP,
    DateTimeLogin      DATETIME     NULL,
    Dismissed          TINYINT(1)   NOT NULL DEFAULT 0,
    Faculty            VARCHAR(150) NOT NULL DEFAULT '',
    BarCode            VARCHAR(50)  NOT NULL DEFAULT '',
    SetMark            TINYINT(1)   NOT NULL DEFAULT 0,
    Hostel             TINYINT(1)   NOT NULL DEFAULT 0
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE Faculty (
    Title VARCHAR(150) NOT NULL PRIMARY KEY,
    Dean  VARCHAR(150) NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE Banks (
    Title VARCHAR(150) NOT NULL PRIMARY KEY
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE StudentStatus (
    Id         INT          NOT NULL AUTO_INCREMENT PRIMARY KEY,
    StatusType VARCHAR(20)  NOT NULL,
    Title      VARCHAR(150) NOT NULL,
    SortOrder  INT          NOT NULL DEFAULT 0
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE Student (
    StudentNumber       VARCHAR(30)  NOT NULL PRIMARY KEY,
    FIO                 VARCHAR(150) NOT NULL,
    GenitiveFIO         VARCHAR(150) NOT NULL DEFAULT '',
    DateOfEntry         DATE         NULL,
    EducationalGroup    VARCHAR(50)  NOT NULL DEFAULT '',
    AcademicStatus      VARCHAR(150) NULL,
    FinancialStatus     VARCHAR(150) NULL,
    Faculty             VARCHAR(150) NOT NULL DEFAULT '',
    Phone               VARCHAR(30)  NULL,
    BankAccountNumber   VARCHAR(50)  NULL,
    Bank                VARCHAR(150) NULL,
    PassportSeries      VARCHAR(10)  NULL,
    PassportID          VARCHAR(20)  NULL,
    PassportIssuingBy   VARCHAR(255) NOT NULL DEFAULT '',
    Registration        VARCHAR(255) NOT NULL DEFAULT '',
    PassportIssuingDate DATE         NULL,
    DateOfBirth         DATE         NULL,
    StudentPaid         INT          NOT NULL DEFAULT 0,
    StudentMustPay      INT          NOT NULL DEFAULT 0,
    UpdatedAt           TIMESTAMP(6) NOT NULL DEFAULT CURRENT_TIMESTAMP(6) ON UPDATE CURRENT_TIMESTAMP(6)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE Section (
    IDSection             INT          NOT NULL PRIMARY KEY,
    Title                 VARCHAR(150) NOT NULL,
    SocialGrant           TINYINT(1)   NOT NULL DEFAULT 0,
    SocialCategory        TINYINT(1)   NOT NULL DEFAULT 0,
    SocialWork            TINYINT(1)   NOT NULL DEFAULT 0,
    AverageScore          TINYINT(1)   NOT NULL DEFAULT 0,
    CountTrip             TINYINT(1)   NOT NULL DEFAULT 0,
    CountRefusal          TINYINT(1)   NOT NULL DEFAULT 0,
    Course                TINYINT(1)   NOT NULL DEFAULT 0,
    SumPoint              TINYINT(1)   NOT NULL DEFAULT 0,
    BankAccountNumber     TINYINT(1)   NOT NULL DEFAULT 0,
    ListDean              TINYINT(1)   NOT NULL DEFAULT 0,
    ListAccountDepartment TINYINT(1)   NOT NULL DEFAULT 0,
    ReTrip                TINYINT(1)   NOT NULL DEFAULT 0,
    MoneyCategory         TINYINT(1)   NOT NULL DEFAULT 0,
    Documents             TEXT         NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE Events (
    IdEvent        INT          NOT NULL AUTO_INCREMENT PRIMARY KEY,
    TitleEvent     VARCHAR(255) NOT NULL,
    DateOfEvent    DATE         NOT NULL,
    IDSection      INT          NOT NULL,
    NumberOfPlaces INT          NOT NULL DEFAULT 0,
    Quota          INT          NOT NULL DEFAULT 0,
    TemplatePath   VARCHAR(500) NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE SocialCategory (
    ID            INT           NOT NULL PRIMARY KEY,
    Title         VARCHAR(150)  NOT NULL,
    FullTitle     VARCHAR(500)  NOT NULL DEFAULT '',
    Priority      SMALLINT      NOT NULL DEFAULT 0,
    Point         SMALLINT      NOT NULL DEFAULT 0,
    Money         DECIMAL(10,2) NULL,
    Documents     TEXT          NULL,
    OldCategory   TINYINT(1)    NOT NULL DEFAULT 0,
    Visible       TINYINT(1)    NOT NULL DEFAULT 1,
    AllowMultiple TINYINT(1)    NOT NULL DEFAULT 0
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE CategorySocialWork (
    Id          INT          NOT NULL PRIMARY KEY,
    Title       VARCHAR(255) NOT NULL,
    OldCategory TINYINT(1)   NOT NULL DEFAULT 0
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE SocialWork (
    ID            INT          NOT NULL PRIMARY KEY,
    IDCat         INT          NOT NULL,
    Title         VARCHAR(255) NOT NULL,
    Point         INT          NOT NULL DEFAULT 0,
    Comment       TEXT         NULL,
    OldSocialWork TINYINT(1)   NOT NULL DEFAULT 0
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE Statement (
    IdStatement          INT           NOT NULL PRIMARY KEY,
    DateOfFiling         DATETIME      NOT NULL,
    IdStudent            VARCHAR(30)   NOT NULL,
    IdSection            INT           NOT NULL,
    IdEvent              INT           NOT NULL,
    IdEmployee           INT           NOT NULL,
    SocialGrant          TINYINT(1)    NOT NULL DEFAULT 0,
    IDSocialCategory     INT           NULL,
    MoneyCategory        DECIMAL(10,2) NULL,
    IDCategorySocialWork INT           NULL,
    IDSocialWork         INT           NULL,
    AverageScore         DECIMAL(4,2)  NULL,
    SumPoint             INT           NOT NULL DEFAULT 0,
    Comment              TEXT          NULL,
    Docs                 TINYINT(1)    NOT NULL DEFAULT 0,
    Reserve              TINYINT(1)    NOT NULL DEFAULT 0,
    DateRefusal          DATETIME      NULL,
    DateCancellation     DATETIME      NULL,
    UpdatedAt            TIMESTAMP(6)  NOT NULL DEFAULT CURRENT_TIMESTAMP(6) ON UPDATE CURRENT_TIMESTAMP(6),
    KEY IX_Statement_Student (IdStudent),
    KEY IX_Statement_Event (IdEvent)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE ReceptionHours (
    WeekType   TINYINT NOT NULL,
    DayOfWeek  TINYINT NOT NULL,
    TimeSlot   TIME    NOT NULL,
    EmployeeId INT     NOT NULL,
    PRIMARY KEY (WeekType, DayOfWeek, TimeSlot, EmployeeId)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- The head administrator to sign in with: FIO «Администратор», password «admin».
-- Change the password on the Profile page after the first sign-in.
INSERT INTO Employees (IDEmployee, FIO, FIOFull, LevelOfAccess, PasswordOfEmployee, Faculty)
VALUES (1, 'Администратор', 'Главный администратор', 1,
        '100000.jEOoch5JeNb0aRQp3rTt6g==.FH1xsEvNyzQiuh++qI28GAQxjEFIV4K5H7fCdu1JD9Y=', '');
