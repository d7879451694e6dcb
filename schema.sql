-- Database newhubs: the master table listing and the twelve regional tables the images check reads and clears.
CREATE DATABASE IF NOT EXISTS newhubs;
USE newhubs;
CREATE TABLE IF NOT EXISTS listing (id int primary key, photo_urls text);
CREATE TABLE IF NOT EXISTS listing_active_DC (id int primary key, photo_urls text);
CREATE TABLE IF NOT EXISTS listing_active_DE (id int primary key, photo_urls text);
CREATE TABLE IF NOT EXISTS listing_active_WV (id int primary key, photo_urls text);
CREATE TABLE IF NOT EXISTS listing_active_MD (id int primary key, photo_urls text);
CREATE TABLE IF NOT EXISTS listing_active_PA (id int primary key, photo_urls text);
CREATE TABLE IF NOT EXISTS listing_active_VA (id int primary key, photo_urls text);
CREATE TABLE IF NOT EXISTS listing_inactive_DC (id int primary key, photo_urls text);
CREATE TABLE IF NOT EXISTS listing_inactive_DE (id int primary key, photo_urls text);
CREATE TABLE IF NOT EXISTS listing_inactive_WV (id int primary key, photo_urls text);
CREATE TABLE IF NOT EXISTS listing_inactive_MD (id int primary key, photo_urls text);
CREATE TABLE IF NOT EXISTS listing_inactive_PA (id int primary key, photo_urls text);
CREATE TABLE IF NOT EXISTS listing_inactive_VA (id int primary key, photo_urls text);
