-- The analytics database `camping analytics`: the tables and columns that Server,
-- ThreadedNewUserTask, ThreadedLoadTask and ThreadedExportTask name, Id first in each.
CREATE DATABASE IF NOT EXISTS `camping analytics` CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
USE `camping analytics`;

CREATE TABLE IF NOT EXISTS Player (Id INT AUTO_INCREMENT PRIMARY KEY, Hardware_Id VARCHAR(255) NULL, GameCenter_Id VARCHAR(255) NULL, Facebook_Id VARCHAR(255) NULL);
CREATE TABLE IF NOT EXISTS PlayerSession (Id INT AUTO_INCREMENT PRIMARY KEY, Player_Id INT NOT NULL, Number INT NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS CheckLvl (Id INT AUTO_INCREMENT PRIMARY KEY, Value INT NOT NULL UNIQUE);
CREATE TABLE IF NOT EXISTS PlayerCheckLvl (Id INT AUTO_INCREMENT PRIMARY KEY, Player_Id INT NOT NULL, CheckLvl_Id INT NOT NULL, Nb_Session INT NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS ItemRealCurrency (Id INT AUTO_INCREMENT PRIMARY KEY, Name VARCHAR(128) NOT NULL UNIQUE);
CREATE TABLE IF NOT EXISTS PlayerRealCurrency (Id INT AUTO_INCREMENT PRIMARY KEY, Player_Id INT NOT NULL, ItemRealCurrency_Id INT NOT NULL, Lvl INT NOT NULL DEFAULT 0, Nb_Session INT NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS RealCurrencyPurchased (Id INT AUTO_INCREMENT PRIMARY KEY, ItemRealCurrency_Id INT NOT NULL, Nb_Purchased INT NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS ItemHC (Id INT AUTO_INCREMENT PRIMARY KEY, Name VARCHAR(128) NOT NULL UNIQUE);
CREATE TABLE IF NOT EXISTS PlayerItemHC (Id INT AUTO_INCREMENT PRIMARY KEY, Player_Id INT NOT NULL, ItemHC_Id INT NOT NULL, Nb_Purchased INT NOT NULL DEFAULT 0);
-- Hero_Id holds the hero's name, as Server.BuyHero writes it.
CREATE TABLE IF NOT EXISTS PlayerHeroPurchased (Id INT AUTO_INCREMENT PRIMARY KEY, Player_Id INT NOT NULL, Hero_Id VARCHAR(128) NOT NULL, Lvl INT NOT NULL DEFAULT 0, Nb_Session INT NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS MiniGame (Id INT AUTO_INCREMENT PRIMARY KEY, Name VARCHAR(64) NOT NULL UNIQUE);
CREATE TABLE IF NOT EXISTS PlayerMiniGameFirstLaunch (Id INT AUTO_INCREMENT PRIMARY KEY, Player_Id INT NOT NULL, Minigame_Id INT NOT NULL, Lvl INT NOT NULL DEFAULT 0, Nb_Session INT NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS PlayerPetanqueTutorial (Id INT AUTO_INCREMENT PRIMARY KEY, Player_Id INT NOT NULL, Result TINYINT NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS PetanqueTheme (Id INT AUTO_INCREMENT PRIMARY KEY, Name VARCHAR(64) NOT NULL UNIQUE);
CREATE TABLE IF NOT EXISTS PlayerPetanqueTheme (Id INT AUTO_INCREMENT PRIMARY KEY, Player_Id INT NOT NULL, Theme_Id INT NOT NULL, Nb INT NOT NULL DEFAULT 0);

-- Rows looked up by Name or Value, from Assets/Resources: every tenth camping level of
-- City Builder/XML/XpCap.xml (Server.checkLvlUpCamping), the shop items of Base/XML/shop.xml bought
-- with hard currency (Server.BuyItemHC; none is sold for real money yet, so ItemRealCurrency stays
-- empty), the mini games (MiniGameManager sends its TypeOfGame) and the petanque themes
-- (PetanqueManager sends theme_00, its default, or the number of the shop's Theme_NN).
INSERT IGNORE INTO CheckLvl (Value) VALUES (10), (20), (30), (40), (50);
INSERT IGNORE INTO ItemHC (Name) VALUES ('swimming_pool'), ('Ball_05'), ('pack_sc_1000');
INSERT IGNORE INTO MiniGame (Name) VALUES ('MiniGolf'), ('Runner'), ('Petanque');
INSERT IGNORE INTO PetanqueTheme (Name) VALUES ('theme_00'), ('theme_01');
