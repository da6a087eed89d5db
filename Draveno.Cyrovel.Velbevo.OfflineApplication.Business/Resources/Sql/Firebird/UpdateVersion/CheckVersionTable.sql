/* 1: есть ли таблица версий; 2: актуальная версия (4-й столбец - версия схемы БД) */
SELECT 1 FROM RDB$RELATIONS WHERE RDB$RELATION_NAME = 'VERSIONS';
SELECT VERSIONID, MAJOR, MINOR, DBVERSION FROM VERSIONS WHERE ISLATEST = 1;
