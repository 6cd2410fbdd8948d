CREATE TABLE "{0}"."aspnet_Roles" (RoleId CHAR(36) PRIMARY KEY, ApplicationId CHAR(36), RoleName VARCHAR(256));
CREATE TABLE "{0}"."aspnet_UsersInRoles" (UserId CHAR(36), RoleId CHAR(36), PRIMARY KEY (UserId, RoleId));
