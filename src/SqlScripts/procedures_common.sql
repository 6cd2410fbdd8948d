CREATE PROCEDURE "{0}"."aspnet_Applications_CreateApplication"(pApplicationName VARCHAR(256), pApplicationId CHAR(36))
BEGIN
IF NOT EXISTS (SELECT * FROM aspnet_Applications WHERE ApplicationName = pApplicationName) THEN
INSERT INTO aspnet_Applications VALUES (pApplicationId, pApplicationName);
END IF;
SELECT ApplicationId FROM aspnet_Applications WHERE ApplicationName = pApplicationName;
END;
CREATE PROCEDURE "{0}"."aspnet_CheckSchemaVersion"(pFeature VARCHAR(128), pCompatibleSchemaVersion VARCHAR(128))
BEGIN
SELECT COUNT(*) FROM aspnet_SchemaVersions WHERE Feature = pFeature AND CompatibleSchemaVersion = pCompatibleSchemaVersion;
END;
CREATE PROCEDURE "{0}"."aspnet_Users_CreateUser"(pApplicationId CHAR(36), pUserId CHAR(36), pUserName VARCHAR(256), pIsAnonymous BIT)
BEGIN
INSERT INTO aspnet_Users VALUES (pUserId, pApplicationId, pUserName, pIsAnonymous, CURRENT_TIMESTAMP);
END;
CREATE PROCEDURE "{0}"."aspnet_Users_DeleteUser"(pUserId CHAR(36))
BEGIN
DELETE FROM aspnet_Users WHERE UserId = pUserId;
END;
