-- Stand-in for the MES database: the tables and the stored procedures that the work-order sheet calls,
-- as PostgreSQL set-returning functions. Applied again on each start; it keeps the rows.
CREATE SCHEMA IF NOT EXISTS DEL;
CREATE SCHEMA IF NOT EXISTS MES;
CREATE SCHEMA IF NOT EXISTS FAB;
CREATE SCHEMA IF NOT EXISTS UTL;

CREATE TABLE IF NOT EXISTS DEL.Assets (
    AssetId int PRIMARY KEY,
    AssetName text NOT NULL,
    ParentAssetId int
);

CREATE TABLE IF NOT EXISTS MES.Shifts (
    ShiftId int PRIMARY KEY,
    ProductionDate date NOT NULL,
    Shift text,
    Crew text
);

CREATE TABLE IF NOT EXISTS UTL.Settings (
    SettingName text PRIMARY KEY,
    Value text
);

CREATE TABLE IF NOT EXISTS FAB.WorkOrders (
    WorkOrderId int PRIMARY KEY,
    ShiftId int NOT NULL,
    WorkOrderNumber text,
    AssetId int NOT NULL,
    ProductId int,
    ClipId int,
    ClipPartNumber text,
    CustomerClipPartNumber text,
    ClipGauge double precision,
    ClipWidthTolerance text,
    ClipHeightTolerance text,
    ClipMaterialGrade text,
    ClipTestCheckCycle int,
    ClipHoleSizes text,
    ClipHoleDetail text,
    ClipPunchParts text,
    ClipButtonParts text,
    ClipTotalHoles int,
    Quantity int,
    Sequence int NOT NULL DEFAULT 0,
    Status text,
    Notes text,
    Ship text,
    PartNumber text,
    CustomerName text,
    SectionName text,
    GradeName text,
    Program text,
    CutLength double precision,
    FinishedLength double precision,
    BundleCount int,
    EntryKeeper text,
    ExitKeeper text,
    BottomKeeper text,
    ClipWidth double precision,
    ClipHeight double precision,
    HolePattern text,
    HoleGage text,
    SideGage text,
    WebHoles text,
    Tolerance text,
    CleaningCycle int,
    StickSize text,
    GroovedTimber text,
    PaintCutType text,
    SpecialInstructions text,
    BandUp boolean,
    TargetLength double precision,
    TopTolerance double precision,
    BottomTolerance double precision,
    FinishPcB int,
    MillLength double precision,
    MillPcB int
);

-- A column wins over an argument of the same name, so the bodies refer to the arguments by position.
CREATE OR REPLACE FUNCTION DEL.GetDelayAssetsGrouped()
RETURNS SETOF DEL.Assets LANGUAGE sql STABLE AS $$
    SELECT * FROM DEL.Assets ORDER BY AssetId
$$;

CREATE OR REPLACE FUNCTION MES.GetShiftByParameters(ShiftId int)
RETURNS TABLE (CurrentProductionDate date, CurrentShift text, CurrentCrew text) LANGUAGE sql STABLE AS $$
    SELECT s.ProductionDate, s.Shift, s.Crew FROM MES.Shifts s WHERE s.ShiftId = $1
$$;

CREATE OR REPLACE FUNCTION FAB.GetWorkOrders(AssetId int, ShiftId int)
RETURNS SETOF FAB.WorkOrders LANGUAGE sql STABLE AS $$
    SELECT * FROM FAB.WorkOrders w WHERE w.AssetId = $1 AND w.ShiftId = $2 ORDER BY w.Sequence
$$;

CREATE OR REPLACE FUNCTION UTL.GetSettings()
RETURNS SETOF UTL.Settings LANGUAGE sql STABLE AS $$
    SELECT * FROM UTL.Settings
$$;
