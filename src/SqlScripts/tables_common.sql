CREATE TABLE "{0}"."aspnet_SchemaVersions" (Feature VARCHAR(128), CompatibleSchemaVersion VARCHAR(128), IsCurrentVersion BIT, PRIMARY KEY (Feature, CompatibleSchemaVersion));
CREATE TABLE "{0}"."aspnet_Applications" (ApplicationId CHAR(36) PRIMARY KEY, ApplicationName VARCHAR(256));
CREATE TABLE "{0}"."aspnet_Users" (UserId CHAR(36) PRIMARY KEY, ApplicationId CHAR(36), UserName VARCHAR(256), IsAnonymous BIT, LastActivityDate DATETIME);
