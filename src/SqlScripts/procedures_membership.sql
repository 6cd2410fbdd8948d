CREATE PROCEDURE "{0}"."aspnet_Membership_ChangePasswordQuestionAndAnswer"(pUserId CHAR(36), pPasswordQuestion VARCHAR(256), pPasswordAnswer VARCHAR(128))
BEGIN
UPDATE aspnet_Membership SET PasswordQuestion = pPasswordQuestion, PasswordAnswer = pPasswordAnswer WHERE UserId = pUserId;
END;
CREATE PROCEDURE "{0}"."aspnet_Membership_CreateUser"(pApplicationId CHAR(36), pUserId CHAR(36), pUserName VARCHAR(256), pPassword VARCHAR(128), pPasswordSalt VARCHAR(128), pPasswordFormat INTEGER, pEmail VARCHAR(256), pPasswordQuestion VARCHAR(256), pPasswordAnswer VARCHAR(128), pIsApproved BIT)
BEGIN
IF NOT EXISTS (SELECT * FROM aspnet_Users WHERE UserId = pUserId) THEN
CALL aspnet_Users_CreateUser(pApplicationId, pUserId, pUserName, 0);
END IF;
INSERT INTO aspnet_Membership VALUES (pUserId, pPassword, pPasswordFormat, pPasswordSalt, pEmail, pPasswordQuestion, pPasswordAnswer, pIsApproved, 0, CURRENT_TIMESTAMP, CURRENT_TIMESTAMP, CURRENT_TIMESTAMP, 0, NULL);
END;
CREATE PROCEDURE "{0}"."aspnet_Membership_FindUsers"(pApplicationId CHAR(36), pUserNameToMatch VARCHAR(256), pEmailToMatch VARCHAR(256))
BEGIN
SELECT u.UserName, u.LastActivityDate, m.* FROM aspnet_Users u JOIN aspnet_Membership m ON u.UserId = m.UserId
WHERE u.ApplicationId = pApplicationId AND (pUserNameToMatch IS NULL OR u.UserName LIKE pUserNameToMatch) AND (pEmailToMatch IS NULL OR m.Email LIKE pEmailToMatch) ORDER BY u.UserName;
END;
CREATE PROCEDURE "{0}"."aspnet_Membership_GetAllUsers"(pApplicationId CHAR(36))
BEGIN
SELECT u.UserName, u.LastActivityDate, m.* FROM aspnet_Users u JOIN aspnet_Membership m ON u.UserId = m.UserId WHERE u.ApplicationId = pApplicationId ORDER BY u.UserName;
END;
CREATE PROCEDURE "{0}"."aspnet_Membership_GetNumberOfUsersOnline"(pApplicationId CHAR(36), pSince DATETIME)
BEGIN
SELECT COUNT(*) FROM aspnet_Users u JOIN aspnet_Membership m ON u.UserId = m.UserId WHERE u.ApplicationId = pApplicationId AND u.LastActivityDate > pSince;
END;
CREATE PROCEDURE "{0}"."aspnet_Membership_GetPassword"(pUserId CHAR(36), pPasswordAnswer VARCHAR(128))
BEGIN
SELECT Password, PasswordFormat FROM aspnet_Membership WHERE UserId = pUserId AND PasswordAnswer = pPasswordAnswer;
END;
CREATE PROCEDURE "{0}"."aspnet_Membership_GetPasswordWithFormat"(pUserId CHAR(36))
BEGIN
SELECT Password, PasswordFormat, PasswordSalt, IsApproved, IsLockedOut, FailedPasswordAttemptCount FROM aspnet_Membership WHERE UserId = pUserId;
END;
CREATE PROCEDURE "{0}"."aspnet_Membership_GetUserByEmail"(pApplicationId CHAR(36), pEmail VARCHAR(256))
BEGIN
SELECT u.UserName FROM aspnet_Users u JOIN aspnet_Membership m ON u.UserId = m.UserId WHERE u.ApplicationId = pApplicationId AND m.Email = pEmail;
END;
CREATE PROCEDURE "{0}"."aspnet_Membership_GetUserByName"(pApplicationId CHAR(36), pUserName VARCHAR(256))
BEGIN
SELECT u.UserName, u.LastActivityDate, m.* FROM aspnet_Users u JOIN aspnet_Membership m ON u.UserId = m.UserId WHERE u.ApplicationId = pApplicationId AND u.UserName = pUserName;
END;
CREATE PROCEDURE "{0}"."aspnet_Membership_GetUserByUserId"(pUserId CHAR(36))
BEGIN
SELECT u.UserName, u.LastActivityDate, m.* FROM aspnet_Users u JOIN aspnet_Membership m ON u.UserId = m.UserId WHERE u.UserId = pUserId;
END;
CREATE PROCEDURE "{0}"."aspnet_Membership_ResetPassword"(pUserId CHAR(36), pPassword VARCHAR(128), pPasswordSalt VARCHAR(128), pPasswordAnswer VARCHAR(128))
BEGIN
UPDATE aspnet_Membership SET Password = pPassword, PasswordSalt = pPasswordSalt, LastPasswordChangedDate = CURRENT_TIMESTAMP WHERE UserId = pUserId AND PasswordAnswer = pPasswordAnswer;
END;
CREATE PROCEDURE "{0}"."aspnet_Membership_SetPassword"(pUserId CHAR(36), pPassword VARCHAR(128), pPasswordSalt VARCHAR(128), pPasswordFormat INTEGER)
BEGIN
UPDATE aspnet_Membership SET Password = pPassword, PasswordSalt = pPasswordSalt, PasswordFormat = pPasswordFormat, LastPasswordChangedDate = CURRENT_TIMESTAMP WHERE UserId = pUserId;
END;
CREATE PROCEDURE "{0}"."aspnet_Membership_UnlockUser"(pUserId CHAR(36))
BEGIN
UPDATE aspnet_Membership SET IsLockedOut = 0, FailedPasswordAttemptCount = 0 WHERE UserId = pUserId;
END;
CREATE PROCEDURE "{0}"."aspnet_Membership_UpdateUser"(pUserId CHAR(36), pEmail VARCHAR(256), pComment LONG VARCHAR, pIsApproved BIT)
BEGIN
UPDATE aspnet_Membership SET Email = pEmail, "Comment" = pComment, IsApproved = pIsApproved WHERE UserId = pUserId;
END;
CREATE PROCEDURE "{0}"."aspnet_Membership_UpdateUserInfo"(pUserId CHAR(36), pIsPasswordCorrect BIT, pMaxInvalidPasswordAttempts INTEGER)
BEGIN
IF pIsPasswordCorrect = 1 THEN
UPDATE aspnet_Membership SET FailedPasswordAttemptCount = 0, LastLoginDate = CURRENT_TIMESTAMP WHERE UserId = pUserId;
ELSE
UPDATE aspnet_Membership SET FailedPasswordAttemptCount = FailedPasswordAttemptCount + 1 WHERE UserId = pUserId;
UPDATE aspnet_Membership SET IsLockedOut = 1 WHERE UserId = pUserId AND FailedPasswordAttemptCount >= pMaxInvalidPasswordAttempts;
END IF;
END;
