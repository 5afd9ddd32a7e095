-- The Chinook database in its plainest form: the Track table and a few of its rows.
CREATE TABLE [dbo].[Track] ([TrackId] INT NOT NULL PRIMARY KEY, [Name] NVARCHAR(200) NOT NULL, [AlbumId] INT);
INSERT INTO [dbo].[Track] ([TrackId], [Name], [AlbumId]) VALUES
(1, 'For Those About To Rock (We Salute You)', 1),
(6, 'Put The Finger On You', 1),
(7, 'Let''s Get It Up', 1),
(23, 'Walk On Water', 5),
(24, 'Love In An Elevator', 5),
(25, 'Rag Doll', 5),
(26, 'What It Takes', 5),
(27, 'Dude (Looks Like A Lady)', 5);
