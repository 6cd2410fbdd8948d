CREATE TABLE "{0}"."aspnet_Paths" (PathId CHAR(36) PRIMARY KEY, ApplicationId CHAR(36), Path VARCHAR(256));
CREATE TABLE "{0}"."aspnet_PersonalizationPerUser" (PathId CHAR(36), UserId CHAR(36), PageSettings LONG VARCHAR, LastUpdatedDate DATETIME, PRIMARY KEY (PathId, UserId));
CREATE TABLE "{0}"."aspnet_PersonalizationAllUsers" (PathId CHAR(36) PRIMARY KEY, PageSettings LONG VARCHAR, LastUpdatedDate DATETIME);
