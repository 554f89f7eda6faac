-- Sample data for the start and the tests: three configured tables, one stopped, rows of year 114
CREATE TABLE acBudget (
    bgYear nvarchar(3) NOT NULL,
    bgItem nvarchar(20) NOT NULL,
    bgAmount int NULL,
    bgYearNote nvarchar(20) NULL, -- 年度備註
    CreateUser nvarchar(20) NULL,
    CreateDTime datetime NULL,
    ModifyUser nvarchar(20) NULL,
    ModifyDTime datetime NULL,
    PRIMARY KEY (bgYear, bgItem)
);
CREATE TABLE acHoliday (
    hdYear nvarchar(3) NOT NULL,
    hdDate char(4) NOT NULL,
    hdName nvarchar(20) NULL,
    hdKind char(1) NULL -- F = same date every year
);
INSERT INTO sysDataTransfer VALUES ('acBudget', 'bgYear', NULL, NULL);
INSERT INTO sysDataTransfer VALUES ('acHoliday', 'hdYear', 'AND hdKind = ''F''', '0');
INSERT INTO sysDataTransfer VALUES ('acClosing', 'clYear', NULL, '1');
INSERT INTO acBudget VALUES ('114', '人事費', 500000, '含加班費', 'amy', '2025-01-02 09:00:00', 'amy', '2025-03-01 10:00:00');
INSERT INTO acBudget VALUES ('114', '業務費', 120000, NULL, 'amy', '2025-01-02 09:00:00', NULL, NULL);
INSERT INTO acHoliday VALUES ('114', '0101', '元旦', 'F');
INSERT INTO acHoliday VALUES ('114', '1010', '國慶日', 'F');
INSERT INTO acHoliday VALUES ('114', '0129', '春節', 'M');
