using System.Text;
using Draveno.Cyrovel.Velbevo.Reports.Templates;

namespace OfflineApplication.Tests.Reports
{
    /// <summary>
    /// Hand-made quarterly template: three title items (one with a dictionary), a section of single rows
    /// (code column, a mandatory number column and an optional text column) and a section of multiple rows
    /// keyed by a dictionary specific, two dictionaries and three controls (one limited by a period clause, one summing a row range).
    /// </summary>
    internal static class Samples
    {
        public const string TemplateXml =
@"<?xml version=""1.0"" encoding=""utf-8""?>
<metaForm code=""600001"" idp=""4"" idf=""12"" shifr=""1-Т"" name=""Сведения о продукции"" obj=""okpo"" OKUD=""600001"" version=""01-02-2020"" format-version=""1.3"">
  <settings><sign>false</sign><validation>always</validation><notEmpty>true</notEmpty></settings>
  <title>
    <item field=""okpo"" name=""ОКПО"" />
    <item field=""name"" name=""Наименование"" />
    <item field=""okved"" name=""ОКВЭД"" dic=""s_okved"" />
  </title>
  <sections>
    <section code=""1"" name=""Производство"">
      <columns>
        <column code=""1"" type=""B"" name=""Код строки"" />
        <column code=""3"" type=""Z"" name=""Всего""><default-cell column=""3"" format=""N(10,2)"" inputType=""1"" /></column>
        <column code=""4"" type=""Z"" name=""Примечание""><default-cell column=""4"" format=""C(20)"" inputType=""2"" /></column>
      </columns>
      <rows>
        <row code=""1"" type=""F"" name=""Всего"" />
        <row code=""2"" type=""F"" name=""в том числе экспорт"" />
        <row type=""C"" name=""Справочно"" />
      </rows>
    </section>
    <section code=""2"" name=""Продукция"">
      <columns>
        <column code=""1"" type=""B"" name=""Код строки"" />
        <column code=""2"" type=""S"" fld=""s1"" name=""Вид продукции""><default-cell column=""2"" dic=""s_prod"" format=""C(10)"" inputType=""1"" vldType=""1"" /></column>
        <column code=""3"" type=""Z"" name=""Объём""><default-cell column=""3"" format=""N(10)"" inputType=""2"" /></column>
      </columns>
      <rows>
        <row code=""1"" type=""M"" grv=""2"" name=""Продукция"" />
      </rows>
    </section>
  </sections>
  <controls>
    <control id=""1"" name=""Экспорт не больше всего"" rule=""{[1][1][3]} |&gt;=| {[1][2][3]}"" />
    <control id=""2"" name=""Во II квартале всего не меньше 100"" rule=""{[1][1][3]} |&gt;=| 100"" periodClause=""(&amp;NP = 2)"" tip=""false"" />
    <control id=""3"" name=""Строки со 2-й не больше 500"" rule=""sum {[1][2-9][3]} |&lt;=| 500"" />
  </controls>
  <dics>
    <dic id=""s_okved"" name=""ОКВЭД""><term id=""10.1"">Мясо</term><term id=""10.2"">Рыба</term></dic>
    <dic id=""s_prod"" name=""Продукция""><term id=""01"">Колбаса</term><term id=""02"">Консервы</term></dic>
  </dics>
</metaForm>";

        public static WsrtTemplate LoadTemplate()
        {
            return WsrtTemplate.LoadFromBytes(Encoding.UTF8.GetBytes(TemplateXml));
        }
    }
}
