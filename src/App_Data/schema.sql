-- The page's database on MariaDB; loading it again does no harm.
CREATE TABLE IF NOT EXISTS tblSITemplate (
    nTemplateId INT PRIMARY KEY,
    nOCType INT NOT NULL,
    sOCMsmqpath VARCHAR(200) NOT NULL,
    sOCProfileDBConString VARCHAR(500) NOT NULL,
    nManagerInstanceId INT NOT NULL
);

CREATE TABLE IF NOT EXISTS tblUserInfo (
    sUserId VARCHAR(50) NOT NULL,
    sGroupId VARCHAR(50) NOT NULL,
    nTemplateId INT NOT NULL,
    sOMConString VARCHAR(500) NOT NULL,
    PRIMARY KEY (sUserId, sGroupId)
);

CREATE TABLE IF NOT EXISTS tblUniqueDeviceIdentifier (
    sUserId VARCHAR(50) NOT NULL,
    sGroupId VARCHAR(50) NOT NULL,
    sSessionId VARCHAR(100) NOT NULL,
    sProduct VARCHAR(50) NOT NULL,
    sChannel VARCHAR(50) NOT NULL,
    sIPAddress VARCHAR(50) NOT NULL,
    dLastUpdateTime DATETIME NOT NULL,
    PRIMARY KEY (sUserId, sSessionId)
);

DELIMITER //

CREATE OR REPLACE PROCEDURE stp_GetUserInfo(IN p_UserId VARCHAR(50), IN p_GroupId VARCHAR(50))
BEGIN
    SELECT nTemplateId, sOMConString FROM tblUserInfo WHERE sUserId = p_UserId AND sGroupId = p_GroupId;
END //

CREATE OR REPLACE PROCEDURE stp_GetSITemplate(IN p_TemplateId INT)
BEGIN
    SELECT nOCType, sOCMsmqpath, sOCProfileDBConString, nManagerInstanceId FROM tblSITemplate WHERE nTemplateId = p_TemplateId;
END //

CREATE OR REPLACE PROCEDURE stp_GetUniqueDeviceIdentifier(IN p_UserId VARCHAR(50), IN p_GroupId VARCHAR(50))
BEGIN
    SELECT sSessionId, sProduct, sChannel, sIPAddress, dLastUpdateTime FROM tblUniqueDeviceIdentifier
    WHERE sUserId = p_UserId AND sGroupId = p_GroupId ORDER BY dLastUpdateTime DESC;
END //

-- p_SessionDetails: <SessionDetails><Session><SessionId>...</SessionId></Session>...</SessionDetails>
CREATE OR REPLACE PROCEDURE stp_DeleteSessionFromUniqueDeviceIdentifier(IN p_UserId VARCHAR(50), IN p_SessionDetails TEXT)
BEGIN
    DECLARE i INT DEFAULT 1;
    DECLARE n INT DEFAULT ExtractValue(p_SessionDetails, 'count(/SessionDetails/Session)');
    WHILE i <= n DO
        DELETE FROM tblUniqueDeviceIdentifier WHERE sUserId = p_UserId
            AND sSessionId = ExtractValue(p_SessionDetails, '/SessionDetails/Session[$i]/SessionId');
        SET i = i + 1;
    END WHILE;
END //

DELIMITER ;
