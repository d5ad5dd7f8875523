CREATE TABLE serials (
    BarCodes varchar(50)
);

CREATE TABLE SerialsLog_Taltanex (
    TransactionDate datetime,
    Sender varchar(20),
    Message varchar(500),
    ID varchar(10)
);
