-- Schema and seed data of the ValraVik database (PostgreSQL).
create table state (stateid serial primary key, statename text not null);
create table district (districtid serial primary key, stateid int not null references state, districtname text not null);
create table scheme (schemeid int primary key, districtid int not null references district, schemename text not null, imagepath text);
create table schemecategory (categoryid serial primary key, schemeid int not null references scheme, categoryname text not null, imagepath text);
create table bhktype (bhktypeid serial primary key, categoryid int not null references schemecategory, bhkname text not null);
create table floormaster (floormasterid serial primary key, bhktypeid int not null references bhktype, floorno text not null, tokenamount int);
create table reservation (reservationid serial primary key, reservationname text not null);
create table registrationamount (schemeid int, categoryid int, reservationid int, regamt int not null, primary key (schemeid, categoryid, reservationid));
create table horizontalcategory (hcategoryid serial primary key, hcategoryname text not null);
create table relation (relationid serial primary key, relationname text not null);
create table otp (otpid serial primary key, mobileno text not null, otpno text not null, createddate timestamp not null default now());
create table users (username text primary key, password text not null, applicantname text, roleid int, createdby text, userip text, createddate timestamp not null default now());
create table applicantmaster (
    applicantid serial primary key, schemeid int references scheme, schemecategoryid int, bhk int, floor int, applicanttype text,
    applicantname text, gender text, fathername text, mobileno text, dateofbirth text, panno text, maritalstatus text,
    nomineename text, nomineerelationid int, applicantaddress text, stateid int, districtid int, pincode text,
    bankname text, accountholdername text, accountno text, ifsccode text, paymenttype text, reservationid int,
    horizontalcategoryid int, registrationamt text, photopath text, pancardpath text, reservationcertificate text,
    freedomfightercertificate text, horizontalcertificate text, createdby text, userip text, createddate timestamp not null default now());

insert into state (statename) values ('Uttar Pradesh'), ('Uttarakhand');
insert into district (stateid, districtname) values (1, 'Moradabad'), (1, 'Budaun'), (1, 'Gonda'), (1, 'Jhansi'), (1, 'Bijnor'), (2, 'Dehradun');
insert into scheme (schemeid, districtid, schemename, imagepath) values
    (4, 1, 'Moradabad Awas Yojana', '/Images/placeholder.png'), (6, 2, 'Budaun Awas Yojana', '/Images/placeholder.png'),
    (7, 3, 'Gonda Awas Yojana', '/Images/placeholder.png'), (8, 4, 'Jhansi Awas Yojana', '/Images/placeholder.png'),
    (9, 5, 'Bijnor Awas Yojana', '/Images/placeholder.png');
insert into schemecategory (schemeid, categoryname, imagepath) select schemeid, 'LIG', '/Images/placeholder.png' from scheme order by schemeid;
insert into schemecategory (schemeid, categoryname, imagepath) values (4, 'MIG', '/Images/placeholder.png');
insert into bhktype (categoryid, bhkname) select categoryid, '2 BHK' from schemecategory order by categoryid;
insert into bhktype (categoryid, bhkname) values (6, '3 BHK');
insert into floormaster (bhktypeid, floorno, tokenamount) select bhktypeid, 'Ground Floor', 25000 from bhktype order by bhktypeid;
insert into floormaster (bhktypeid, floorno, tokenamount) values (1, 'First Floor', null);
insert into reservation (reservationname) values ('General'), ('SC/ST'), ('OBC');
insert into registrationamount select c.schemeid, c.categoryid, r.reservationid, case r.reservationid when 1 then 5000 else 2500 end
    from schemecategory c cross join reservation r;
insert into horizontalcategory (hcategoryname) values ('None'), ('Freedom Fighter'), ('Ex-Serviceman'), ('Divyang');
insert into relation (relationname) values ('Father'), ('Mother'), ('Spouse'), ('Son'), ('Daughter');
