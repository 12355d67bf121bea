-- The tables that codOutlayCodeT reads and writes, as SQL Server holds them.
CREATE TABLE codOutlayCode (
    codCodeVer      int           NOT NULL,
    oulOutlayCode   nvarchar(20)  NOT NULL,
    oulOutlayName   nvarchar(100) NULL,
    oulLevel        int           NULL,
    oulLevelEnd     int           NULL,
    oulAccKind      nvarchar(10)  NULL,
    oulCodeKind     nvarchar(10)  NULL,
    oulCodeFinal    nvarchar(10)  NULL,
    oulMapMainCode  nvarchar(20)  NULL,
    oulMapPlanCode  nvarchar(20)  NULL,
    oulMapWorkCode  nvarchar(20)  NULL,
    oulCheckNo      nvarchar(20)  NULL,
    oulAliasNo      nvarchar(20)  NULL,
    oulAliasName    nvarchar(100) NULL,
    oulCreateDate   datetime      NULL,
    oulStopFlag     nvarchar(1)   NULL,
    oulStopDate     datetime      NULL,
    oulChildCnt     int           NULL,
    oulAbateKind    nvarchar(10)  NULL,
    oulCategory     nvarchar(10)  NULL,
    CONSTRAINT PK_codOutlayCode PRIMARY KEY (oulOutlayCode, codCodeVer)
);

-- The last system number drawn in each year.
CREATE TABLE actWay (
    acwYear int NOT NULL,
    acwNo   int NOT NULL,
    CONSTRAINT PK_actWay PRIMARY KEY (acwYear)
);

-- Which outlay codes each department may use ('' or 0: any).
CREATE TABLE actAccCode (
    accDepCode    nvarchar(10) NOT NULL,
    accCodeVer    int          NOT NULL,
    accOutlayCode nvarchar(20) NOT NULL,
    accChildCnt   int          NULL
);
