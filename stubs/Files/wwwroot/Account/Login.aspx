<%@ Page Language="C#" %>
<html><body><p>Skyline sign-in</p></body></html>
