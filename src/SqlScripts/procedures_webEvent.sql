CREATE PROCEDURE "{0}"."aspnet_WebEvent_LogEvent"(pEventId CHAR(32), pEventTime DATETIME, pEventType VARCHAR(256), pEventCode INTEGER, pMessage VARCHAR(1024), pDetails LONG VARCHAR)
BEGIN
INSERT INTO aspnet_WebEvent_Events VALUES (pEventId, pEventTime, pEventType, pEventCode, pMessage, pDetails);
END;
