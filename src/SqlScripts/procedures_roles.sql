CREATE PROCEDURE "{0}"."aspnet_Roles_CreateRole"(pApplicationId CHAR(36), pRoleId CHAR(36), pRoleName VARCHAR(256))
BEGIN
INSERT INTO aspnet_Roles VALUES (pRoleId, pApplicationId, pRoleName);
END;
CREATE PROCEDURE "{0}"."aspnet_Roles_DeleteRole"(pApplicationId CHAR(36), pRoleName VARCHAR(256))
BEGIN
DELETE FROM aspnet_UsersInRoles WHERE RoleId IN (SELECT RoleId FROM aspnet_Roles WHERE ApplicationId = pApplicationId AND RoleName = pRoleName);
DELETE FROM aspnet_Roles WHERE ApplicationId = pApplicationId AND RoleName = pRoleName;
END;
CREATE PROCEDURE "{0}"."aspnet_Roles_RoleExists"(pApplicationId CHAR(36), pRoleName VARCHAR(256))
BEGIN
SELECT COUNT(*) FROM aspnet_Roles WHERE ApplicationId = pApplicationId AND RoleName = pRoleName;
END;
CREATE PROCEDURE "{0}"."aspnet_UsersInRoles_AddUserToRole"(pApplicationId CHAR(36), pUserName VARCHAR(256), pRoleName VARCHAR(256))
BEGIN
INSERT INTO aspnet_UsersInRoles SELECT u.UserId, r.RoleId FROM aspnet_Users u, aspnet_Roles r
WHERE u.ApplicationId = pApplicationId AND u.UserName = pUserName AND r.ApplicationId = pApplicationId AND r.RoleName = pRoleName;
END;
CREATE PROCEDURE "{0}"."aspnet_UsersInRoles_FindUsersInRole"(pApplicationId CHAR(36), pRoleName VARCHAR(256), pUserNameToMatch VARCHAR(256))
BEGIN
SELECT u.UserName FROM aspnet_UsersInRoles ur JOIN aspnet_Users u ON ur.UserId = u.UserId JOIN aspnet_Roles r ON ur.RoleId = r.RoleId
WHERE r.ApplicationId = pApplicationId AND r.RoleName = pRoleName AND u.UserName LIKE pUserNameToMatch ORDER BY u.UserName;
END;
CREATE PROCEDURE "{0}"."aspnet_UsersInRoles_GetUsersOrRoles"(pApplicationId CHAR(36), pUserName VARCHAR(256), pRoleName VARCHAR(256))
BEGIN
SELECT u.UserName, r.RoleName FROM aspnet_UsersInRoles ur JOIN aspnet_Users u ON ur.UserId = u.UserId JOIN aspnet_Roles r ON ur.RoleId = r.RoleId
WHERE r.ApplicationId = pApplicationId AND (u.UserName = pUserName OR r.RoleName = pRoleName);
END;
CREATE PROCEDURE "{0}"."aspnet_UsersInRoles_IsUserInRole"(pApplicationId CHAR(36), pUserName VARCHAR(256), pRoleName VARCHAR(256))
BEGIN
SELECT COUNT(*) FROM aspnet_UsersInRoles ur JOIN aspnet_Users u ON ur.UserId = u.UserId JOIN aspnet_Roles r ON ur.RoleId = r.RoleId
WHERE r.ApplicationId = pApplicationId AND u.UserName = pUserName AND r.RoleName = pRoleName;
END;
CREATE PROCEDURE "{0}"."aspnet_UsersInRoles_RemoveUserFromRole"(pApplicationId CHAR(36), pUserName VARCHAR(256), pRoleName VARCHAR(256))
BEGIN
DELETE FROM aspnet_UsersInRoles WHERE UserId = (SELECT UserId FROM aspnet_Users WHERE ApplicationId = pApplicationId AND UserName = pUserName)
AND RoleId = (SELECT RoleId FROM aspnet_Roles WHERE ApplicationId = pApplicationId AND RoleName = pRoleName);
END;
