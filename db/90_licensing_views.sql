-- shared with issue 7: the ledger accounts (Account) and sub-accounts (AcSub) that TestDB.getDSForXML reads,
-- as views of the account master, made only where the accounts' own file has not made them
DO $$
BEGIN
    IF to_regclass('account') IS NULL THEN
        CREATE VIEW Account AS SELECT * FROM AcMast;
    END IF;
    IF to_regclass('acsub') IS NULL THEN
        CREATE VIEW AcSub AS SELECT * FROM AcMast;
    END IF;
END $$;
