-- Example data for flexgui-dbvoting.xml, loaded after dbvoting-schema.sql: one agenda with a static
-- delegate list of four delegates, a motion (majority 50.5 %, quorum 50 % of the delegates) and an
-- election that gets a run-off when no candidate wins.
INSERT INTO agenda (id, name, description, date_created, status, static_delegatelist) VALUES
  (1, 'Members meeting', 'Annual meeting', NOW(), 'open', 1);
INSERT INTO agendaitem (id, agenda_id, name, description, lft, rgt, type, dayordernumber) VALUES
  (1, 1, 'Opening', 'Welcome', 1, 2, 0, 1),
  (2, 1, 'Motion 1', 'Accept the annual report', 3, 4, 2, 2),
  (3, 1, 'Election of the chair', 'Three candidates', 5, 6, 2, 3),
  (4, 1, 'Closing', '', 7, 8, 0, 4);
INSERT INTO votingitem (agendaitem_id, name, description, majority, quorum, quorum_type, use_priority) VALUES
  (2, 'Motion 1', 'Accept the annual report', 50.5, 50, 1, 0),
  (3, 'Chair', 'Election of the chair', 50, 2, 0, 1);
INSERT INTO votingoption (id, name) VALUES (1, 'Yes'), (2, 'No'), (3, 'Abstain'), (4, 'Anna'), (5, 'Ben'), (6, 'Carla');
INSERT INTO votingoptionspervotingitem (votingitem_id, votingoption_id, rank, color, always_on, resultstring, can_be_result, priority) VALUES
  (2, 1, 1, '00FF00', 0, 'accepted', 1, 1), (2, 2, 2, 'FF0000', 0, 'rejected', 1, 2), (2, 3, 3, 'C0C0C0', 1, '', 0, 3),
  (3, 4, 1, '0000FF', 0, 'Anna', 1, 1), (3, 5, 2, '00FFFF', 0, 'Ben', 1, 2), (3, 6, 3, 'FF00FF', 0, 'Carla', 1, 3),
  (3, 3, 4, 'C0C0C0', 1, '', 0, 4);
INSERT INTO user (id, name) VALUES (1, 'Anna'), (2, 'Ben'), (3, 'Carla'), (4, 'Dirk');
INSERT INTO staticdelegatelist (agenda_id, user_id, allowed_to_vote) VALUES (1, 1, 1), (1, 2, 1), (1, 3, 1), (1, 4, 1);
INSERT INTO delegategroup (id, name) VALUES (1, 'Group A');
INSERT INTO delegatespergroup (delegategroup_id, delegate_id) VALUES (1, 1), (1, 2);
