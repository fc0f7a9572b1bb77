-- Tables DBTools.SaveComputerInfo writes to (database turtledb, role factoryuser).
CREATE TABLE computerid (
    compid text,
    compname text,
    macaddress text,
    os text
);

CREATE TABLE factoryprogram (
    compid text,
    logindate date,
    logintime timestamp,
    project text,
    swversion text,
    manufacturer text,
    sn integer
);
