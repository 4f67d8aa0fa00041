-- Update script of the compact database (cylezoCompact.sdf), run by the command dbCreateCEObjects:
-- one statement a line; the lines from "--version{N+1}" on run, N being the last number in Versions.
--version0
create table Versions (VersionId int identity(1,1) primary key, VersionNumber int not null, UpdateDate datetime not null)
insert into Versions(VersionNumber, UpdateDate) values(0, GETDATE())
