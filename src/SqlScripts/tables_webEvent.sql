CREATE TABLE "{0}"."aspnet_WebEvent_Events" (EventId CHAR(32) PRIMARY KEY, EventTime DATETIME, EventType VARCHAR(256), EventCode INTEGER, "Message" VARCHAR(1024), Details LONG VARCHAR);
