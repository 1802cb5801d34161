CREATE TABLE t_system_info (key TEXT PRIMARY KEY, value TEXT);
INSERT INTO t_system_info (key, value) VALUES ('VERSION', '1.0.0');
INSERT INTO t_system_info (key, value) VALUES ('ISCONTINUE', '0');
INSERT INTO t_system_info (key, value) VALUES ('COMMNUM', '');
CREATE TABLE t_enter_info (
    TaxpayerSeq TEXT PRIMARY KEY, TaxpayerCode TEXT, TaxDeviceNo TEXT, TaxpayerName TEXT, Address TEXT,
    Telephone TEXT, Bank TEXT, BankAccount TEXT, Phone TEXT, MailAddress TEXT, STATUS TEXT, UpdateDate TEXT);
CREATE TABLE t_invoice_info (
    InvoiceKey TEXT PRIMARY KEY, TaxpayerName TEXT, TaxpayerCode TEXT, Telephone TEXT, Address TEXT,
    Bank TEXT, BankAccount TEXT, Phone TEXT, MailAddress TEXT, STATUS TEXT, UpdateDate TEXT);
