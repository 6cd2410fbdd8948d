CREATE PROCEDURE "{0}"."aspnet_Paths_CreatePath"(pApplicationId CHAR(36), pPath VARCHAR(256), pPathId CHAR(36))
BEGIN
IF NOT EXISTS (SELECT * FROM aspnet_Paths WHERE ApplicationId = pApplicationId AND Path = pPath) THEN
INSERT INTO aspnet_Paths VALUES (pPathId, pApplicationId, pPath);
END IF;
SELECT PathId FROM aspnet_Paths WHERE ApplicationId = pApplicationId AND Path = pPath;
END;
CREATE PROCEDURE "{0}"."aspnet_Personalization_ResetSharedState"(pPathId CHAR(36))
BEGIN
DELETE FROM aspnet_PersonalizationAllUsers WHERE PathId = pPathId;
END;
CREATE PROCEDURE "{0}"."aspnet_Personalization_ResetUserState"(pPathId CHAR(36), pUserId CHAR(36))
BEGIN
DELETE FROM aspnet_PersonalizationPerUser WHERE PathId = pPathId AND UserId = pUserId;
END;
CREATE PROCEDURE "{0}"."aspnet_Personalization_ResetPageSettings"(pPathId CHAR(36), pUserId CHAR(36))
BEGIN
IF pUserId IS NULL THEN
CALL aspnet_Personalization_ResetSharedState(pPathId);
ELSE
CALL aspnet_Personalization_ResetUserState(pPathId, pUserId);
END IF;
END;
CREATE PROCEDURE "{0}"."aspnet_Personalization_SetPageSettings"(pPathId CHAR(36), pUserId CHAR(36), pPageSettings LONG VARCHAR)
BEGIN
CALL aspnet_Personalization_ResetPageSettings(pPathId, pUserId);
IF pUserId IS NULL THEN
INSERT INTO aspnet_PersonalizationAllUsers VALUES (pPathId, pPageSettings, CURRENT_TIMESTAMP);
ELSE
INSERT INTO aspnet_PersonalizationPerUser VALUES (pPathId, pUserId, pPageSettings, CURRENT_TIMESTAMP);
END IF;
END;
CREATE PROCEDURE "{0}"."aspnet_Personalization_GetPageSettings"(pPathId CHAR(36), pUserId CHAR(36))
BEGIN
IF pUserId IS NULL THEN
SELECT PageSettings FROM aspnet_PersonalizationAllUsers WHERE PathId = pPathId;
ELSE
SELECT PageSettings FROM aspnet_PersonalizationPerUser WHERE PathId = pPathId AND UserId = pUserId;
END IF;
END;
CREATE PROCEDURE "{0}"."aspnet_Personalization_DeleteAllState"(pApplicationId CHAR(36), pAllUsersScope BIT)
BEGIN
IF pAllUsersScope = 1 THEN
DELETE FROM aspnet_PersonalizationAllUsers WHERE PathId IN (SELECT PathId FROM aspnet_Paths WHERE ApplicationId = pApplicationId);
ELSE
DELETE FROM aspnet_PersonalizationPerUser WHERE PathId IN (SELECT PathId FROM aspnet_Paths WHERE ApplicationId = pApplicationId);
END IF;
END;
CREATE PROCEDURE "{0}"."aspnet_Personalization_FindState"(pApplicationId CHAR(36), pAllUsersScope BIT, pPathToMatch VARCHAR(256), pUserNameToMatch VARCHAR(256))
BEGIN
IF pAllUsersScope = 1 THEN
SELECT p.Path, NULL AS UserName, s.LastUpdatedDate FROM aspnet_Paths p JOIN aspnet_PersonalizationAllUsers s ON p.PathId = s.PathId
WHERE p.ApplicationId = pApplicationId AND p.Path LIKE pPathToMatch;
ELSE
SELECT p.Path, u.UserName, s.LastUpdatedDate FROM aspnet_Paths p JOIN aspnet_PersonalizationPerUser s ON p.PathId = s.PathId JOIN aspnet_Users u ON s.UserId = u.UserId
WHERE p.ApplicationId = pApplicationId AND p.Path LIKE pPathToMatch AND u.UserName LIKE pUserNameToMatch;
END IF;
END;
CREATE PROCEDURE "{0}"."aspnet_Personalization_GetCountOfState"(pApplicationId CHAR(36), pAllUsersScope BIT, pPathToMatch VARCHAR(256), pUserNameToMatch VARCHAR(256))
BEGIN
IF pAllUsersScope = 1 THEN
SELECT COUNT(*) FROM aspnet_Paths p JOIN aspnet_PersonalizationAllUsers s ON p.PathId = s.PathId
WHERE p.ApplicationId = pApplicationId AND p.Path LIKE pPathToMatch;
ELSE
SELECT COUNT(*) FROM aspnet_Paths p JOIN aspnet_PersonalizationPerUser s ON p.PathId = s.PathId JOIN aspnet_Users u ON s.UserId = u.UserId
WHERE p.ApplicationId = pApplicationId AND p.Path LIKE pPathToMatch AND u.UserName LIKE pUserNameToMatch;
END IF;
END;
