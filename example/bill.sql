create table bill (ts_id int primary key, name varchar(20), amount int);
insert into bill values (1, 'paper', 12), (2, 'ink', 30), (3, 'stamps', 8), (4, 'folders', 15),
  (5, 'pens', 6), (6, 'tape', 4), (7, 'envelopes', 9), (8, 'labels', 11), (9, 'toner', 55),
  (10, 'clips', 3), (11, 'binders', 21), (12, 'markers', 7);
