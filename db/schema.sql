-- Schema of the two databases the portal uses (T-SQL). Types follow how the code uses each column:
-- dates are text 'yyyy-MM-dd' and times text 'HH:mm:ss' (the pages cut them by position with
-- Substring and compare them with BETWEEN on 'yyyy-MM-dd' strings, which sorts right as text);
-- columns written with GETDATE() and read through CONVERT(..., 102/103/108) are datetime;
-- flags are int (the code tests .ToString() for "1"/"0" and writes "= 1"; a bit would read "True");
-- the firm quantities of tb_planing_status are text because the vendor Excel upload compares each
-- cell's text with the column's ToString() (notes/vendor-order-labels-invoice.md), the plan
-- quantity of tb_planing_plan is decimal(18,3); prices are decimal; everything else nvarchar.
-- Tables read with SELECT * and indexed by position keep the column order the code reads
-- (tb_useracess, tb_admin_password, tb_connect_sap, tb_mrp_sendmail_vender, tb_planing_firm1,
-- VenderProfile tb_vender). A column whose meaning the code fixes but whose name it never states
-- (positional reads) has a descriptive name; one the code neither names nor reads is fieldNN
-- (NN = its position), kept only to give the table the column count the code indexes.
CREATE DATABASE GARRETRA_EDI_Center;
GO
USE GARRETRA_EDI_Center;
GO

-- Internal users (MRP planners level 3, managers 1, buyers/PC 2). Logins read SELECT TOP(1) * by
-- position (Default, page_login_mp, page_login_pc: 15 columns): [1] user_name, [3] name_us,
-- [5] active flag, [8] vender_id, [9] user type 'P', [10] level_type, [12] site_new, [13] email_new.
-- Also changepassword (pass_name), MP_Confirm/plan_upload_seq (vender_id, email_new),
-- plan_approve_home/_seq (level_type = '2'), plan_buyer_home (email_new), DeliveryReport (name_us),
-- plan_upload_item.2/.3/.4 (mobile, email_new).
CREATE TABLE dbo.tb_useracess (
    id_index int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    user_name nvarchar(50) NULL,
    pass_name nvarchar(50) NULL,
    name_us nvarchar(255) NULL,
    field04 nvarchar(255) NULL,
    active_flag int NULL,
    field06 nvarchar(255) NULL,
    field07 nvarchar(255) NULL,
    vender_id nvarchar(50) NULL,
    user_type nvarchar(10) NULL,
    level_type nvarchar(10) NULL,
    field11 nvarchar(255) NULL,
    site_new nvarchar(10) NULL,
    email_new nvarchar(255) NULL,
    mobile nvarchar(50) NULL
);
GO

-- Vendor logins checked by Default.aspx; password changed by vender_changepassword.
CREATE TABLE dbo.tb_user_vender_login (
    id_index int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    user_vender nvarchar(50) NULL,
    password_vender nvarchar(50) NULL
);
GO

-- Master password for Default.aspx (SELECT TOP(1) *, reads [0]).
CREATE TABLE dbo.tb_admin_password (
    pass_name nvarchar(50) NOT NULL PRIMARY KEY
);
GO

-- Login log written by Default, page_login_mp, page_login_pc (sys_date = long date text,
-- sys_time = long time text).
CREATE TABLE dbo.tb_login_user_edi (
    id_index int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    login_user nvarchar(50) NULL,
    name_user nvarchar(255) NULL,
    vender_id nvarchar(50) NULL,
    sys_date nvarchar(100) NULL,
    sys_time nvarchar(50) NULL,
    msg_login nvarchar(50) NULL,
    ip_address nvarchar(50) NULL,
    site_new nvarchar(10) NULL
);
GO

-- SAP connection parameters: Function.SAPConnect reads SELECT * WHERE indexes = '1' by position
-- [1] NAME, [2] SYSID, [3] ASHOST, [4] CLIENT, [5] USER, [6] PASSWD, [7] LANG, [8] POOL_SIZE,
-- [9] MAX_POOL_SIZE (every SAP page).
CREATE TABLE dbo.tb_connect_sap (
    indexes int NOT NULL PRIMARY KEY,
    sap_name nvarchar(50) NULL,
    sap_sysid nvarchar(50) NULL,
    sap_ashost nvarchar(255) NULL,
    sap_client nvarchar(10) NULL,
    sap_user nvarchar(50) NULL,
    sap_passwd nvarchar(255) NULL,
    sap_lang nvarchar(10) NULL,
    sap_pool_size nvarchar(10) NULL,
    sap_max_pool_size nvarchar(10) NULL
);
GO

-- Forecast / approve plan lines (events FA, F1), one row per schedule line; WorkOn = 1 is the current
-- version, WorkOn = 0 rows with the same SAKey are the history (plan_revise_*). Read and updated by
-- MP_Confirm, MP_Confirm_New, MP_Cancel, BU_Cancel, Vender_Confirm, Vender_ExportExcel,
-- plan_upload_seq, plan_upload_item, plan_approve_home/_seq, plan_buyer_home/_item/_seq, plan_order,
-- plan_invoice(_home), plan_revise_mgr/_mrp/_vender, report_plan_mrp/_vender.
-- StatusAck is 'YYMM$YYMM$<marker>' (F0, F1, F1*, F0*, F2, F2*, W, FCMP, FCMG, FCVD).
CREATE TABLE dbo.tb_planing_plan (
    indexes int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    SAKey nvarchar(100) NULL,
    SANo nvarchar(50) NULL,
    Item nvarchar(50) NULL,
    Sequence nvarchar(50) NULL,
    Vender nvarchar(50) NULL,
    Company nvarchar(255) NULL,
    Plant nvarchar(10) NULL,
    Location nvarchar(50) NULL,
    MRPControl nvarchar(50) NULL,
    MRPName nvarchar(255) NULL,
    MatNo nvarchar(50) NULL,
    ArticleMat nvarchar(100) NULL,
    Description nvarchar(255) NULL,
    Date nvarchar(20) NULL,
    Qty decimal(18,3) NULL,
    Unit nvarchar(20) NULL,
    Price decimal(18,2) NULL,
    ReschedDate nvarchar(20) NULL,
    ExmStr nvarchar(255) NULL,
    StatusAck nvarchar(100) NULL,
    StatusModify int NULL,
    Version nvarchar(10) NULL,
    F0 int NULL,
    CKD int NULL,
    UnForecast int NULL,
    F0Upload int NULL,
    CKDUpload int NULL,
    F1Upload int NULL,
    F2Upload int NULL,
    Invoice nvarchar(255) NULL,
    WorkOn int NULL,
    WorkDate datetime NULL
);
GO

-- Firm lines (events F2 = MRP firm, F2* = vendor confirmed), one row per schedule line; WorkOn_ = 1
-- current, WorkOn_ = 0 history. Read by almost every plan, label, preview, invoice and report page;
-- written by Vender_Confirm, plan_order (confirm upload), MP_Cancel (Status_), page_qtylock
-- (QtyLk_), plan_invoice / plan_invoice_home (Invoice_). MRP_Firm_Qty_, Vender_Firm_Qty_ are text
-- such as '100.000' (round-trip compare of the vendor Excel upload; Convert.ToDouble elsewhere).
CREATE TABLE dbo.tb_planing_status (
    indexes_ int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    SAKey_ nvarchar(100) NULL,
    SANo_ nvarchar(50) NULL,
    Item_ nvarchar(50) NULL,
    Sequence_ nvarchar(50) NULL,
    VenderID_ nvarchar(50) NULL,
    Company_ nvarchar(255) NULL,
    Plant_ nvarchar(10) NULL,
    Location_ nvarchar(50) NULL,
    DocType_ nvarchar(50) NULL,
    MRP_Control_ nvarchar(50) NULL,
    MRP_Name_ nvarchar(255) NULL,
    MatNo_ nvarchar(50) NULL,
    ArticleMat_ nvarchar(100) NULL,
    Description_ nvarchar(255) NULL,
    MRP_Firm_Date_ nvarchar(20) NULL,
    MRP_Firm_Time_ nvarchar(20) NULL,
    MRP_Firm_Qty_ nvarchar(50) NULL,
    MRP_Firm_Unit_ nvarchar(20) NULL,
    Vender_Firm_Date_ nvarchar(20) NULL,
    Vender_Firm_Time_ nvarchar(20) NULL,
    Vender_Firm_Qty_ nvarchar(50) NULL,
    Vender_Firm_Unit_ nvarchar(20) NULL,
    QtyDivDown_ nvarchar(50) NULL,
    QtyDivUp_ nvarchar(50) NULL,
    Price_ decimal(18,2) NULL,
    ReschedDate_ nvarchar(20) NULL,
    ExmStr_ nvarchar(255) NULL,
    Status_ nvarchar(50) NULL,
    Status_Ack_ nvarchar(100) NULL,
    Status_Modify_ int NULL,
    QtyLk_ int NULL,
    F0_ int NULL,
    CKD_ int NULL,
    UnForecast_ int NULL,
    F0_Upload_ int NULL,
    CKD_Upload_ int NULL,
    F1Upload_ int NULL,
    F2Upload_ int NULL,
    Invoice_ nvarchar(255) NULL,
    WorkOn_ int NULL,
    WorkDate_ datetime NULL
);
GO

-- Mail-once log of the MRP send-for-approval (MP_Confirm, plan_upload_seq); all values text as written.
CREATE TABLE dbo.tb_planing_logsendmail (
    indexes int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    id_user nvarchar(50) NULL,
    id_vender nvarchar(50) NULL,
    datesend nvarchar(20) NULL,
    datefrom nvarchar(20) NULL,
    dateto nvarchar(20) NULL
);
GO

-- Vendor e-mail addresses (email, email_delete, email_update, plan_upload_item send_mail).
CREATE TABLE dbo.tb_user_vender (
    id_index int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    field_name nvarchar(100) NULL,
    vendor_qad nvarchar(50) NULL,
    mail nvarchar(255) NULL,
    vendor_sap nvarchar(50) NULL,
    vendor_oldcode nvarchar(50) NULL,
    vendor_value nvarchar(50) NULL
);
GO

-- Change log of tb_user_vender (email ADD, email_delete DELETE, email_update UPDATE).
CREATE TABLE dbo.tb_user_vender_setting (
    id_index int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    vendor_sap nvarchar(50) NULL,
    mail nvarchar(255) NULL,
    eventF nvarchar(20) NULL,
    mrp_user nvarchar(50) NULL,
    workdate datetime NULL,
    mail_new nvarchar(255) NULL
);
GO

-- Plan-release mail log (plan_upload_item INSERT; plan_upload_item.2/.3/.4 SELECT * reading
-- [0]..[7], so at least 8 columns). dateFrm/dateTo hold the 2-digit month, time 'HH:mm',
-- mrp_user '<MRP>:P<plant>'.
CREATE TABLE dbo.tb_mrp_sendmail_vender (
    id_index int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    vender_id nvarchar(50) NULL,
    dateFrm nvarchar(20) NULL,
    dateTo nvarchar(20) NULL,
    time nvarchar(20) NULL,
    mrp_user nvarchar(50) NULL,
    eventF nvarchar(20) NULL,
    sa_no nvarchar(50) NULL,
    workdate datetime NULL
);
GO

-- Manager approval mail log (plan_approve_home, plan_approve_seq).
CREATE TABLE dbo.tb_mrp_sendmail_pc (
    id_index int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    vender_id nvarchar(50) NULL,
    dateFrm nvarchar(20) NULL,
    dateTo nvarchar(20) NULL,
    time nvarchar(20) NULL,
    mrp_user nvarchar(50) NULL,
    eventF nvarchar(20) NULL,
    sa_no nvarchar(50) NULL,
    mail nvarchar(max) NULL,
    workdate datetime NULL
);
GO

-- Buyer/PC approval mail log (plan_buyer_home, plan_buyer_seq).
CREATE TABLE dbo.tb_mrp_sendmail_mp (
    id_index int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    vender_id nvarchar(50) NULL,
    dateFrm nvarchar(20) NULL,
    dateTo nvarchar(20) NULL,
    time nvarchar(20) NULL,
    mrp_user nvarchar(50) NULL,
    eventF nvarchar(20) NULL,
    sa_no nvarchar(50) NULL,
    mail nvarchar(max) NULL,
    workdate datetime NULL,
    pc_user_approve nvarchar(50) NULL
);
GO

-- Shipping-list / label mail log with the recipients (plan_mrp_label, plan_mrp_label_seq).
CREATE TABLE dbo.tb_mrp_sendshiplabel_vender (
    id_index int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    vender_id nvarchar(50) NULL,
    dateFrm nvarchar(20) NULL,
    dateTo nvarchar(20) NULL,
    time nvarchar(20) NULL,
    mrp_user nvarchar(50) NULL,
    eventF nvarchar(20) NULL,
    sa_no nvarchar(50) NULL,
    mail nvarchar(max) NULL,
    workdate datetime NULL
);
GO

-- Shipping round sent to the vendor, plant 1001 (plan_mrp_label, plan_mrp_label_seq write and read
-- the last CONVERT(..,workdate,103/108) ORDER BY id_index DESC; DeliveryReport counts rows with
-- CONVERT(VARCHAR(10),workdate,102) BETWEEN and lists vender_id). date is 'dd-MM-yyyy', time 'HH:mm:ss'.
CREATE TABLE dbo.tb_mrp_sendshiplabel_vender_round_kk (
    id_index int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    vender_id nvarchar(50) NULL,
    date nvarchar(20) NULL,
    time nvarchar(20) NULL,
    mrp_user nvarchar(50) NULL,
    eventF nvarchar(20) NULL,
    sa_no nvarchar(50) NULL,
    workdate datetime NULL
);
GO

-- Shipping round sent to the vendor, plant 1002 (plan_mrp_label, plan_mrp_label_seq write and read
-- the last CONVERT(..,workdate,103/108) ORDER BY id_index DESC; DeliveryReport counts rows with
-- CONVERT(VARCHAR(10),workdate,102) BETWEEN and lists vender_id). date is 'dd-MM-yyyy', time 'HH:mm:ss'.
CREATE TABLE dbo.tb_mrp_sendshiplabel_vender_round_km23 (
    id_index int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    vender_id nvarchar(50) NULL,
    date nvarchar(20) NULL,
    time nvarchar(20) NULL,
    mrp_user nvarchar(50) NULL,
    eventF nvarchar(20) NULL,
    sa_no nvarchar(50) NULL,
    workdate datetime NULL
);
GO

-- Shipping round sent to the vendor, plant 1003 (plan_mrp_label, plan_mrp_label_seq write and read
-- the last CONVERT(..,workdate,103/108) ORDER BY id_index DESC; DeliveryReport counts rows with
-- CONVERT(VARCHAR(10),workdate,102) BETWEEN and lists vender_id). date is 'dd-MM-yyyy', time 'HH:mm:ss'.
CREATE TABLE dbo.tb_mrp_sendshiplabel_vender_round_mpi (
    id_index int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    vender_id nvarchar(50) NULL,
    date nvarchar(20) NULL,
    time nvarchar(20) NULL,
    mrp_user nvarchar(50) NULL,
    eventF nvarchar(20) NULL,
    sa_no nvarchar(50) NULL,
    workdate datetime NULL
);
GO

-- Shipping round sent to the vendor, plant 1004 (plan_mrp_label, plan_mrp_label_seq write and read
-- the last CONVERT(..,workdate,103/108) ORDER BY id_index DESC; DeliveryReport counts rows with
-- CONVERT(VARCHAR(10),workdate,102) BETWEEN and lists vender_id). date is 'dd-MM-yyyy', time 'HH:mm:ss'.
CREATE TABLE dbo.tb_mrp_sendshiplabel_vender_round_rjn (
    id_index int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    vender_id nvarchar(50) NULL,
    date nvarchar(20) NULL,
    time nvarchar(20) NULL,
    mrp_user nvarchar(50) NULL,
    eventF nvarchar(20) NULL,
    sa_no nvarchar(50) NULL,
    workdate datetime NULL
);
GO

-- Shipping round sent to the vendor, plant 1005, 1006 and any other plant (plan_mrp_label, plan_mrp_label_seq write and read
-- the last CONVERT(..,workdate,103/108) ORDER BY id_index DESC; DeliveryReport counts rows with
-- CONVERT(VARCHAR(10),workdate,102) BETWEEN and lists vender_id). date is 'dd-MM-yyyy', time 'HH:mm:ss'.
CREATE TABLE dbo.tb_mrp_sendshiplabel_vender_round_banpho (
    id_index int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    vender_id nvarchar(50) NULL,
    date nvarchar(20) NULL,
    time nvarchar(20) NULL,
    mrp_user nvarchar(50) NULL,
    eventF nvarchar(20) NULL,
    sa_no nvarchar(50) NULL,
    workdate datetime NULL
);
GO

-- Old plan table named only by unused Function members (sql_find_po, sql_type).
CREATE TABLE dbo.tb_planings (
    id_index int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    po_number nvarchar(50) NULL,
    site_new nvarchar(10) NULL,
    id_vender nvarchar(50) NULL,
    file_name nvarchar(255) NULL,
    file_name2 nvarchar(50) NULL,
    item_detail nvarchar(255) NULL,
    item_model nvarchar(255) NULL,
    val_d1 decimal(18,3) NULL,
    val_d2 decimal(18,3) NULL,
    val_d3 decimal(18,3) NULL,
    val_d4 decimal(18,3) NULL,
    val_d5 decimal(18,3) NULL,
    val_d6 decimal(18,3) NULL,
    val_d7 decimal(18,3) NULL,
    val_d8 decimal(18,3) NULL,
    val_d9 decimal(18,3) NULL,
    val_d10 decimal(18,3) NULL,
    val_d11 decimal(18,3) NULL,
    val_d12 decimal(18,3) NULL,
    val_d13 decimal(18,3) NULL,
    val_d14 decimal(18,3) NULL,
    val_d15 decimal(18,3) NULL,
    val_d16 decimal(18,3) NULL,
    val_d17 decimal(18,3) NULL,
    val_d18 decimal(18,3) NULL,
    val_d19 decimal(18,3) NULL,
    val_d20 decimal(18,3) NULL,
    val_d21 decimal(18,3) NULL,
    val_d22 decimal(18,3) NULL,
    val_d23 decimal(18,3) NULL,
    val_d24 decimal(18,3) NULL,
    val_d25 decimal(18,3) NULL,
    val_d26 decimal(18,3) NULL,
    val_d27 decimal(18,3) NULL,
    val_d28 decimal(18,3) NULL,
    val_d29 decimal(18,3) NULL,
    val_d30 decimal(18,3) NULL,
    val_d31 decimal(18,3) NULL
);
GO

-- Firm-plan table named only by the unused Function.find_SAPrimaryData (SELECT * WHERE VenderID =
-- @venderid, copies positions [0]..[24], so 25 columns); only VenderID is named by the code.
CREATE TABLE dbo.tb_planing_firm1 (
    id_index int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    VenderID nvarchar(50) NULL,
    field02 nvarchar(255) NULL,
    field03 nvarchar(255) NULL,
    field04 nvarchar(255) NULL,
    field05 nvarchar(255) NULL,
    field06 nvarchar(255) NULL,
    field07 nvarchar(255) NULL,
    field08 nvarchar(255) NULL,
    field09 nvarchar(255) NULL,
    field10 nvarchar(255) NULL,
    field11 nvarchar(255) NULL,
    field12 nvarchar(255) NULL,
    field13 nvarchar(255) NULL,
    field14 nvarchar(255) NULL,
    field15 nvarchar(255) NULL,
    field16 nvarchar(255) NULL,
    field17 nvarchar(255) NULL,
    field18 nvarchar(255) NULL,
    field19 nvarchar(255) NULL,
    field20 nvarchar(255) NULL,
    field21 nvarchar(255) NULL,
    field22 nvarchar(255) NULL,
    field23 nvarchar(255) NULL,
    field24 nvarchar(255) NULL
);
GO

CREATE DATABASE GARRETRA_VenderProfile;
GO
USE GARRETRA_VenderProfile;
GO

-- Vendor master. page_login_mp / page_login_pc (VID2 + VPassword) and Default.aspx (VID2) read
-- SELECT TOP(1) * by position, 58 columns: [2] vendor id (= VID2; ULogin/USNAME/VENDER),
-- [6] vendor name (UNameFull), [25] vendor e-mail (UEmail_Excel). plan_upload_item.2/.3/.4 read
-- VCTel1 WHERE VID2 = vendor code without leading zeros. Positions of VPassword and VCTel1 are
-- not fixed by the code; fieldNN columns are unnamed by the code.
CREATE TABLE dbo.tb_vender (
    id_index int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    field01 nvarchar(255) NULL,
    VID2 nvarchar(50) NULL,
    VPassword nvarchar(50) NULL,
    field04 nvarchar(255) NULL,
    field05 nvarchar(255) NULL,
    VName nvarchar(255) NULL,
    field07 nvarchar(255) NULL,
    field08 nvarchar(255) NULL,
    field09 nvarchar(255) NULL,
    field10 nvarchar(255) NULL,
    field11 nvarchar(255) NULL,
    field12 nvarchar(255) NULL,
    field13 nvarchar(255) NULL,
    field14 nvarchar(255) NULL,
    field15 nvarchar(255) NULL,
    field16 nvarchar(255) NULL,
    field17 nvarchar(255) NULL,
    field18 nvarchar(255) NULL,
    field19 nvarchar(255) NULL,
    field20 nvarchar(255) NULL,
    VCTel1 nvarchar(50) NULL,
    field22 nvarchar(255) NULL,
    field23 nvarchar(255) NULL,
    field24 nvarchar(255) NULL,
    VEmail nvarchar(255) NULL,
    field26 nvarchar(255) NULL,
    field27 nvarchar(255) NULL,
    field28 nvarchar(255) NULL,
    field29 nvarchar(255) NULL,
    field30 nvarchar(255) NULL,
    field31 nvarchar(255) NULL,
    field32 nvarchar(255) NULL,
    field33 nvarchar(255) NULL,
    field34 nvarchar(255) NULL,
    field35 nvarchar(255) NULL,
    field36 nvarchar(255) NULL,
    field37 nvarchar(255) NULL,
    field38 nvarchar(255) NULL,
    field39 nvarchar(255) NULL,
    field40 nvarchar(255) NULL,
    field41 nvarchar(255) NULL,
    field42 nvarchar(255) NULL,
    field43 nvarchar(255) NULL,
    field44 nvarchar(255) NULL,
    field45 nvarchar(255) NULL,
    field46 nvarchar(255) NULL,
    field47 nvarchar(255) NULL,
    field48 nvarchar(255) NULL,
    field49 nvarchar(255) NULL,
    field50 nvarchar(255) NULL,
    field51 nvarchar(255) NULL,
    field52 nvarchar(255) NULL,
    field53 nvarchar(255) NULL,
    field54 nvarchar(255) NULL,
    field55 nvarchar(255) NULL,
    field56 nvarchar(255) NULL,
    field57 nvarchar(255) NULL
);
GO
