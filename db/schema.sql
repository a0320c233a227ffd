-- PostgreSQL schema of the EduDB model: names in lower case, as the given SQL folds them.
create table entities (
    id serial primary key,
    parentid int not null default 0,
    name text,
    type text,
    description text,
    memo text,
    edid int not null default 0,
    authorid int not null default 0,
    datetime timestamp
);
create table entitydics (
    id serial primary key,
    name text,
    type text,
    parentid int not null default 0,
    description text,
    action text,
    howmany int,
    fromid int,
    fromtype text,
    treeplace text,
    defaultval text,
    r text,
    w text,
    sn int not null default 0
);
create table aspnet_users (
    userid uuid primary key,
    username varchar(256) not null unique,
    lastactivitydate timestamp
);
create table aspnet_membership (
    userid uuid primary key references aspnet_users(userid),
    password varchar(128) not null,
    passwordsalt varchar(128) not null,
    email varchar(256),
    createdate timestamp not null
);
create table scheduledatas (
    id serial primary key,
    teacherid int not null default 0,
    courseid int not null default 0,
    classid int not null default 0,
    day int not null default 0,
    hour int not null default 0
);
create table subschools (
    id serial primary key,
    name text
);
create table sections (
    id serial primary key,
    name text,
    subschoolid int not null references subschools(id)
);
create table schoolyears (
    id serial primary key,
    name text
);
create table schoolsemesters (
    id serial primary key,
    name text,
    schoolyearid int not null references schoolyears(id)
);
create table schoolweeks (
    id serial primary key,
    name text,
    schoolsemesterid int not null references schoolsemesters(id)
);
create table schooldays (
    id serial primary key,
    name text,
    schoolweekid int not null references schoolweeks(id)
);
create table timegradeyearplans (
    id serial primary key,
    name text
);
create table timesemesterplans (
    id serial primary key,
    name text,
    timegradeyearplanid int not null references timegradeyearplans(id)
);
create table timeweekplans (
    id serial primary key,
    name text,
    timesemesterplanid int not null references timesemesterplans(id)
);
create table courses (
    id serial primary key,
    name text
);
create table weekskemas (
    id serial primary key
);
create table weekcourseplans (
    id serial primary key,
    courseid int not null references courses(id),
    weekskemaid int not null references weekskemas(id)
);
create table timeweekhourplans (
    id serial primary key,
    weekcourseplanid int not null references weekcourseplans(id),
    timeweekplanid int not null references timeweekplans(id)
);

-- The two SQL Server functions that the given SQL calls.
create function isnumeric(text) returns int language sql immutable as
$$ select case when $1 ~ '^\s*[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?\s*$' then 1 else 0 end $$;
create function isnull(float8, float8) returns float8 language sql immutable as
$$ select coalesce($1, $2) $$;
