<%@ WebService Language="C#" CodeBehind="ReferenceRangeTestUnits.asmx.cs" Class="ReferenceRangeTestUnits" %>
