-- 資料結轉設定：每列一個可結轉的資料表
CREATE TABLE sysDataTransfer (
    tsfTableID nvarchar(50) NOT NULL PRIMARY KEY, -- 資料表名稱
    tsfYearField nvarchar(50) NOT NULL,           -- 年度欄位名稱
    tsbWhereSQL nvarchar(500) NULL,               -- 額外條件，例 AND ...
    tsfStopFlag char(1) NULL                      -- '1' = 停用
);
