CREATE TABLE "{0}"."aspnet_Profile" (UserId CHAR(36) PRIMARY KEY, PropertyNames LONG VARCHAR, PropertyValuesString LONG VARCHAR, LastUpdatedDate DATETIME);
