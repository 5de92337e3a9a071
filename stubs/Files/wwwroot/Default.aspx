<%@ Page Language="C#" %>
<html><body><p>Skyline 7.2.0</p></body></html>
