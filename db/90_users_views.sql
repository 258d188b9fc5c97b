-- Views of the users group over tables of other groups.
-- shared with issue 4: the rights on locations and account heads, given to users and to roles (UserLS)
CREATE VIEW UserLSView AS SELECT UserLSId, LocSecId, AcMastID, AppUserID, RolemastID, R, T FROM UserLS;
