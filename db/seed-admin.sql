-- Admin seed: ids 4000-4999 in the scaffolded tables.
insert into subschools (id,name) values (4000,'本部');
insert into sections (id,name,subschoolid) values (4000,'高中部',4000);
insert into schoolyears (id,name) values (4000,'2024学年');
insert into schoolsemesters (id,name,schoolyearid) values (4000,'第一学期',4000);
insert into schoolweeks (id,name,schoolsemesterid) values (4000,'第1周',4000);
insert into schooldays (id,name,schoolweekid) values (4000,'星期一',4000);
insert into timegradeyearplans (id,name) values (4000,'高一学年计划');
insert into timesemesterplans (id,name,timegradeyearplanid) values (4000,'高一上学期计划',4000);
insert into timeweekplans (id,name,timesemesterplanid) values (4000,'高一第1周计划',4000);
insert into courses (id,name) values (4000,'语文');
insert into weekskemas (id) values (4000),(4001);
insert into weekcourseplans (id,courseid,weekskemaid) values (4000,4000,4000),(4001,4000,4001);
insert into timeweekhourplans (id,weekcourseplanid,timeweekplanid) values (4000,4000,4000);
