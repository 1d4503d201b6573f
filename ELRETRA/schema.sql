create table OT_AccountInfo (pub_no nvarchar(50), pub_user_pass nvarchar(100));
create table OT_HistoryAccountInfo (pub_no nvarchar(50), pub_user_pass nvarchar(100));
create table wkmonitor (wkpubno nvarchar(50), wkstate nvarchar(20), wkcom nvarchar(50), wklogintime datetime, wkonlinetime datetime);
