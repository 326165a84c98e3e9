-- Log of inbound requests and outbound core-system calls.
CREATE TABLE IF NOT EXISTS TPA_ServiceLog (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    RequestUri TEXT,
    RequestMessage TEXT,
    ResMessage TEXT
);

DELIMITER //

CREATE OR REPLACE PROCEDURE sp_TPA_InsertServiceLog(RequestUri TEXT, RequestMessage TEXT)
BEGIN
    INSERT INTO TPA_ServiceLog (RequestUri, RequestMessage) VALUES (RequestUri, RequestMessage);
    SELECT LAST_INSERT_ID();
END //

CREATE OR REPLACE PROCEDURE SP_UpdateLogs(Id INT, ResMessage TEXT)
BEGIN
    UPDATE TPA_ServiceLog SET TPA_ServiceLog.ResMessage = ResMessage WHERE TPA_ServiceLog.Id = Id;
END //

DELIMITER ;
