-- The master server's database `master server data`: the servers MasterServerReporter reports,
-- and one row per server and report with its load.
CREATE DATABASE IF NOT EXISTS `master server data` CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
USE `master server data`;

CREATE TABLE IF NOT EXISTS Server (Id INT AUTO_INCREMENT PRIMARY KEY, IP VARCHAR(64) NOT NULL, Port INT NOT NULL);
CREATE TABLE IF NOT EXISTS ServerData (Id INT AUTO_INCREMENT PRIMARY KEY, Server_Id INT NOT NULL, Date DATETIME NOT NULL, Server_Load DOUBLE NOT NULL DEFAULT 0);
