-- Schema of the database voting plug-in (FlexPlugInDatabaseVoting): the tables and columns that its
-- queries read and write, and the procedures it calls. Load it into the database the plug-in
-- connects to:  mariadb -h 127.0.0.1 -u USER -p DATABASE < dbvoting-schema.sql
-- Agenda items form a nested set per agenda (lft, rgt): an item's sub items lie between its lft and
-- rgt. A voting item is keyed by its agenda item, so "votingitem_id" everywhere is that agenda
-- item's id. Statuses are text: 'open', 'handled', 'cancelled' or what SetAgendaItemStatus gives.

CREATE TABLE agenda (
  id INT AUTO_INCREMENT PRIMARY KEY,
  name VARCHAR(255) NOT NULL,
  description TEXT,
  date_created DATETIME,
  date_last_opened DATETIME,
  status VARCHAR(20) NOT NULL DEFAULT 'open',
  static_delegatelist TINYINT NOT NULL DEFAULT 0
);

CREATE TABLE agendaitem (
  id INT AUTO_INCREMENT PRIMARY KEY,
  agenda_id INT NOT NULL,
  name VARCHAR(255) NOT NULL,
  description TEXT,
  lft INT NOT NULL,
  rgt INT NOT NULL,
  type INT NOT NULL DEFAULT 0,           -- 2: an item that is voted on
  status VARCHAR(20) NOT NULL DEFAULT 'open',
  dayordernumber INT,
  yearordernumber INT,
  open_closed TINYINT NOT NULL DEFAULT 0
);

CREATE TABLE votingitem (
  agendaitem_id INT PRIMARY KEY,
  name VARCHAR(255) NOT NULL,
  description TEXT,
  secret TINYINT NOT NULL DEFAULT 0,
  majority DECIMAL(5,2) NOT NULL DEFAULT 50,  -- percentage of the votes for options that can be a result
  majority_type TINYINT NOT NULL DEFAULT 0,
  quorum DECIMAL(7,2) NOT NULL DEFAULT 0,     -- quorum_type 0: a number of votes; else a percentage of the delegates
  quorum_type TINYINT NOT NULL DEFAULT 0,
  use_priority TINYINT NOT NULL DEFAULT 0,    -- 1: a run-off follows when no option wins; 2: a run-off
  status VARCHAR(20) NOT NULL DEFAULT 'open',
  date_started DATETIME,
  date_stopped DATETIME
);

CREATE TABLE votingoption (
  id INT AUTO_INCREMENT PRIMARY KEY,
  name VARCHAR(255) NOT NULL
);

CREATE TABLE votingoptionspervotingitem (
  id INT AUTO_INCREMENT PRIMARY KEY,
  votingitem_id INT NOT NULL,
  votingoption_id INT NOT NULL,
  rank INT NOT NULL DEFAULT 0,
  color VARCHAR(20) NOT NULL DEFAULT '',
  always_on TINYINT NOT NULL DEFAULT 0,
  resultstring VARCHAR(255) NOT NULL DEFAULT '',
  can_be_result TINYINT NOT NULL DEFAULT 1,
  priority INT NOT NULL DEFAULT 0
);

CREATE TABLE user (
  id INT AUTO_INCREMENT PRIMARY KEY,
  name VARCHAR(255) NOT NULL,
  online TINYINT NOT NULL DEFAULT 0   -- set by whatever logs the delegates in
);

CREATE TABLE delegategroup (
  id INT AUTO_INCREMENT PRIMARY KEY,
  name VARCHAR(255) NOT NULL
);

CREATE TABLE delegatespergroup (
  delegategroup_id INT NOT NULL,
  delegate_id INT NOT NULL,
  PRIMARY KEY (delegategroup_id, delegate_id)
);

CREATE TABLE staticdelegatelist (
  agenda_id INT NOT NULL,
  user_id INT NOT NULL,
  allowed_to_vote TINYINT NOT NULL DEFAULT 1,
  PRIMARY KEY (agenda_id, user_id)
);

CREATE TABLE delegatevotes (
  id INT AUTO_INCREMENT PRIMARY KEY,
  votingitem_id INT NOT NULL,
  votingoption_id INT,                -- NULL: not voted (yet)
  user_id INT NOT NULL,
  date_voted DATETIME
);

DELIMITER //

-- The items of an agenda in agenda order, with their depth in the tree.
CREATE PROCEDURE SELECT_AGENDAITEMS(IN p_agenda_id INT)
BEGIN
  SELECT n.id, n.name, n.description, COUNT(p.id) - 1 AS depth, n.type, n.lft, n.rgt, n.status
  FROM agendaitem n JOIN agendaitem p ON p.agenda_id = n.agenda_id AND n.lft BETWEEN p.lft AND p.rgt
  WHERE n.agenda_id = p_agenda_id
  GROUP BY n.id ORDER BY n.lft;
END //

-- An item and all items below it, in agenda order; hasVotingItem is 1 where a voting item belongs to it.
CREATE PROCEDURE SELECT_SUBAGENDAITEMS(IN p_agendaitem_id INT)
BEGIN
  SELECT c.id, c.name, c.description, c.type, c.status, c.dayordernumber, c.yearordernumber, c.open_closed,
    EXISTS (SELECT 1 FROM votingitem v WHERE v.agendaitem_id = c.id) AS hasVotingItem
  FROM agendaitem p JOIN agendaitem c ON c.agenda_id = p.agenda_id AND c.lft BETWEEN p.lft AND p.rgt
  WHERE p.id = p_agendaitem_id
  ORDER BY c.lft;
END //

-- The delegates on an agenda's static list.
CREATE PROCEDURE SELECT_STATIC_DELEGATELIST(IN p_agenda_id INT)
BEGIN
  SELECT u.id, u.name, s.allowed_to_vote
  FROM staticdelegatelist s JOIN user u ON u.id = s.user_id
  WHERE s.agenda_id = p_agenda_id ORDER BY u.id;
END //

-- The online users who may vote on an item: with a static delegate list those on it that are
-- allowed to vote, else every online user. Without a static list, the item's voting item gets an
-- empty vote row for each of them that has none yet.
CREATE PROCEDURE SELECT_ONLINE_USERS_VOTING(IN p_agendaitem_id INT)
BEGIN
  DECLARE v_agenda_id INT;
  DECLARE v_static TINYINT;
  SELECT a.id, a.static_delegatelist INTO v_agenda_id, v_static
  FROM agenda a JOIN agendaitem i ON i.agenda_id = a.id WHERE i.id = p_agendaitem_id;
  IF v_static = 0 AND EXISTS (SELECT 1 FROM votingitem WHERE agendaitem_id = p_agendaitem_id) THEN
    INSERT INTO delegatevotes (votingitem_id, votingoption_id, user_id, date_voted)
    SELECT p_agendaitem_id, NULL, u.id, NOW() FROM user u
    WHERE u.online = 1 AND NOT EXISTS (SELECT 1 FROM delegatevotes d WHERE d.votingitem_id = p_agendaitem_id AND d.user_id = u.id);
  END IF;
  SELECT u.id, u.name FROM user u
  WHERE u.online = 1 AND (v_static = 0 OR EXISTS (SELECT 1 FROM staticdelegatelist s
    WHERE s.agenda_id = v_agenda_id AND s.user_id = u.id AND s.allowed_to_vote = 1))
  ORDER BY u.id;
END //

-- The number of votes cast on a voting item.
CREATE PROCEDURE SELECT_NUMBER_OF_VOTES(IN p_votingitem_id INT)
BEGIN
  SELECT COUNT(*) AS votes FROM delegatevotes WHERE votingitem_id = p_votingitem_id AND votingoption_id IS NOT NULL;
END //

-- Every vote cast on a voting item.
CREATE PROCEDURE SELECT_VOTINGITEM_RESULTS(IN p_votingitem_id INT)
BEGIN
  SELECT d.user_id, d.votingitem_id, d.votingoption_id, o.name AS votingoption, d.date_voted
  FROM delegatevotes d LEFT JOIN votingoption o ON o.id = d.votingoption_id
  WHERE d.votingitem_id = p_votingitem_id AND d.votingoption_id IS NOT NULL ORDER BY d.user_id;
END //

-- The options of a voting item in rank order, each with its number of votes and the item's majority.
CREATE PROCEDURE SELECT_VOTINGITEM_RESULTS_SIMPLE(IN p_votingitem_id INT)
BEGIN
  SELECT o.votingoption_id, vo.name, (SELECT COUNT(*) FROM delegatevotes d
      WHERE d.votingitem_id = o.votingitem_id AND d.votingoption_id = o.votingoption_id) AS number_of_votes,
    o.rank, o.priority, o.color, o.always_on, o.resultstring, o.can_be_result, v.majority AS votingitem_majority
  FROM votingoptionspervotingitem o JOIN votingitem v ON v.agendaitem_id = o.votingitem_id
    LEFT JOIN votingoption vo ON vo.id = o.votingoption_id
  WHERE o.votingitem_id = p_votingitem_id ORDER BY o.rank, o.id;
END //

CREATE PROCEDURE SET_AGENDAITEM_HANDLED(IN p_agendaitem_id INT)
BEGIN
  UPDATE agendaitem SET status = 'handled' WHERE id = p_agendaitem_id;
END //

-- Inserts a new item right after an item (and its sub items), at the same depth in the same agenda;
-- a NULL status gives 'open'.
CREATE PROCEDURE INSERT_AGENDAITEM_BROTHER(IN p_agendaitem_id INT, IN p_name VARCHAR(255), IN p_description TEXT,
  IN p_dayordernumber INT, IN p_yearordernumber INT, IN p_type INT, IN p_open_closed TINYINT, IN p_status VARCHAR(20))
BEGIN
  DECLARE v_agenda_id INT;
  DECLARE v_rgt INT;
  SELECT agenda_id, rgt INTO v_agenda_id, v_rgt FROM agendaitem WHERE id = p_agendaitem_id;
  UPDATE agendaitem SET rgt = rgt + 2 WHERE agenda_id = v_agenda_id AND rgt > v_rgt;
  UPDATE agendaitem SET lft = lft + 2 WHERE agenda_id = v_agenda_id AND lft > v_rgt;
  INSERT INTO agendaitem (agenda_id, name, description, lft, rgt, type, status, dayordernumber, yearordernumber, open_closed)
  VALUES (v_agenda_id, p_name, p_description, v_rgt + 1, v_rgt + 2, p_type, COALESCE(p_status, 'open'),
    p_dayordernumber, p_yearordernumber, p_open_closed);
END //

DELIMITER ;
