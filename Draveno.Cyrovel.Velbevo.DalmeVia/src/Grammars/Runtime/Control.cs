/*
 * Irony language runtime that carries the data an evaluation needs: the external runtime, gather
 * source, conditional rows, cross-period flag and arithmetic settings. The constructor stores
 * these values, and the two overrides set up the value types the runtime works with and how those
 * types convert.
 */
using System;
using System.Collections.Generic;
using Irony.Interpreter;
using Irony.Parsing;
using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.CalculationEngine;
using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.Types;

namespace Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime {
  internal partial class Control : LanguageRuntime, IRuntimeData {

    public IExternalRuntime ExternalRuntime { get; private set; }
    public IGatherSource GatherSource { get; private set; }
    public List<String[]> ConditionalRows { get; private set; }

    public bool IsCrossPeriod { get; private set; }

    private readonly IArithmeticSetup _doubleMatrixArithmeticSetup;
    private readonly Boolean _doubleMatrixWeak;

    public Control(LanguageData language, IExternalRuntime externalRuntime, IGatherSource gatherSource, IArithmeticSetup arithmeticSetup, bool weak, List<String[]> conditionalRows, bool isCrossPeriod)
        : base(language) {
      _doubleMatrixArithmeticSetup = arithmeticSetup;
      _doubleMatrixWeak = weak;
      ExternalRuntime = externalRuntime;
      GatherSource = gatherSource;
      ConditionalRows = conditionalRows;
      IsCrossPeriod = isCrossPeriod;
    }

    /// <summary>
    /// Clearing first leaves exactly these six types, in this order, even if the base class had
    /// already filled the list.
    /// </summary>
    public override void InitBaseTypeList() {
      BaseTypeSequence.Clear();
      BaseTypeSequence.AddRange(new[] {
                                        typeof(Double),
                                        typeof(Int32),
                                        typeof(Matrix<Double, DoubleCalculator>),
                                        typeof(Boolean),
                                        typeof(BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>),
                                        typeof(PeriodList)
                                      });
    }

    public override void InitTypeConverters() {
      var stringType = typeof(String);
      // This loops over BaseTypeSequence, so InitBaseTypeList must run first. Every listed type
      // except String gets a converter to String.
      foreach (var dataType in BaseTypeSequence) 
        if (dataType != stringType) TypeConverters.Add(dataType, stringType, new TypeConverter(ConvertAnyToString));
      // The int is unboxed before widening, so a boxed 3 becomes 3.0. Casting the boxed object
      // straight to double would throw.
      TypeConverters.Add(typeof(Int32), typeof(Double), o => (double)(int)o);
    }
  }
}
