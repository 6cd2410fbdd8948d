CREATE PROCEDURE "{0}"."aspnet_Profile_DeleteInactiveProfiles"(pApplicationId CHAR(36), pInactiveSinceDate DATETIME)
BEGIN
DELETE FROM aspnet_Profile WHERE UserId IN (SELECT UserId FROM aspnet_Users WHERE ApplicationId = pApplicationId AND LastActivityDate <= pInactiveSinceDate);
END;
CREATE PROCEDURE "{0}"."aspnet_Profile_GetNumberOfInactiveProfiles"(pApplicationId CHAR(36), pInactiveSinceDate DATETIME)
BEGIN
SELECT COUNT(*) FROM aspnet_Users u JOIN aspnet_Profile p ON u.UserId = p.UserId WHERE u.ApplicationId = pApplicationId AND u.LastActivityDate <= pInactiveSinceDate;
END;
CREATE PROCEDURE "{0}"."aspnet_Profile_GetProfiles"(pApplicationId CHAR(36))
BEGIN
SELECT u.UserName, u.IsAnonymous, u.LastActivityDate, p.LastUpdatedDate FROM aspnet_Users u JOIN aspnet_Profile p ON u.UserId = p.UserId WHERE u.ApplicationId = pApplicationId;
END;
CREATE PROCEDURE "{0}"."aspnet_Profile_GetProperties"(pUserId CHAR(36))
BEGIN
SELECT PropertyNames, PropertyValuesString FROM aspnet_Profile WHERE UserId = pUserId;
END;
CREATE PROCEDURE "{0}"."aspnet_Profile_SetProperties"(pUserId CHAR(36), pPropertyNames LONG VARCHAR, pPropertyValuesString LONG VARCHAR)
BEGIN
DELETE FROM aspnet_Profile WHERE UserId = pUserId;
INSERT INTO aspnet_Profile VALUES (pUserId, pPropertyNames, pPropertyValuesString, CURRENT_TIMESTAMP);
END;
