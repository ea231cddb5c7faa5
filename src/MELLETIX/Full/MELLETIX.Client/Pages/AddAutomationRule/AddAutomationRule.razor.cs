using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Radzen.Blazor;
using System;
using System.Buffers;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace __Blazor.MELLETIX.Client.Pages.AddAutomationRule
{
    #pragma warning disable 1591

    internal static class TypeInference
    {
        public static void CreateRadzenDropDown_0<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Collections.IEnumerable __arg0, int __seq1, bool __arg1, int __seq2, global::System.String __arg2, int __seq3, global::System.Object __arg3, int __seq4, global::System.String __arg4, int __seq5, global::System.Object __arg5, int __seq6, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg6, int __seq7, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg7)
        {
        __builder.OpenComponent<global::Radzen.Blazor.RadzenDropDown<TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "Data", (object)__arg0);
        __builder.AddComponentParameter(__seq1, "AllowClear", (object)__arg1);
        __builder.AddComponentParameter(__seq2, "Placeholder", (object)__arg2);
        __builder.AddComponentParameter(__seq3, "style", __arg3);
        __builder.AddComponentParameter(__seq4, "Name", (object)__arg4);
        __builder.AddComponentParameter(__seq5, "Value", __arg5);
        __builder.AddComponentParameter(__seq6, "ValueChanged", (object)__arg6);
        __builder.AddComponentParameter(__seq7, "ValueExpression", (object)__arg7);
        __builder.CloseComponent();
        }
        public static void CreateRadzenDropDown_1<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Collections.IEnumerable __arg0, int __seq1, bool __arg1, int __seq2, global::System.String __arg2, int __seq3, global::System.Object __arg3, int __seq4, global::System.String __arg4, int __seq5, global::System.Object __arg5, int __seq6, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg6, int __seq7, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg7)
        {
        __builder.OpenComponent<global::Radzen.Blazor.RadzenDropDown<TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "Data", (object)__arg0);
        __builder.AddComponentParameter(__seq1, "AllowClear", (object)__arg1);
        __builder.AddComponentParameter(__seq2, "Placeholder", (object)__arg2);
        __builder.AddComponentParameter(__seq3, "style", __arg3);
        __builder.AddComponentParameter(__seq4, "Name", (object)__arg4);
        __builder.AddComponentParameter(__seq5, "Value", __arg5);
        __builder.AddComponentParameter(__seq6, "ValueChanged", (object)__arg6);
        __builder.AddComponentParameter(__seq7, "ValueExpression", (object)__arg7);
        __builder.CloseComponent();
        }
        public static void CreateRadzenDropDown_2<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Collections.IEnumerable __arg0, int __seq1, global::System.String __arg1, int __seq2, global::System.String __arg2, int __seq3, bool __arg3, int __seq4, global::System.String __arg4, int __seq5, global::System.Object __arg5, int __seq6, global::System.String __arg6, int __seq7, global::System.Int32 __arg7, int __seq8, global::Microsoft.AspNetCore.Components.EventCallback<global::Radzen.LoadDataArgs> __arg8, int __seq9, global::System.Object __arg9, int __seq10, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg10, int __seq11, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg11)
        {
        __builder.OpenComponent<global::Radzen.Blazor.RadzenDropDown<TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "Data", (object)__arg0);
        __builder.AddComponentParameter(__seq1, "TextProperty", (object)__arg1);
        __builder.AddComponentParameter(__seq2, "ValueProperty", (object)__arg2);
        __builder.AddComponentParameter(__seq3, "AllowClear", (object)__arg3);
        __builder.AddComponentParameter(__seq4, "Placeholder", (object)__arg4);
        __builder.AddComponentParameter(__seq5, "style", __arg5);
        __builder.AddComponentParameter(__seq6, "Name", (object)__arg6);
        __builder.AddComponentParameter(__seq7, "Count", (object)__arg7);
        __builder.AddComponentParameter(__seq8, "LoadData", (object)__arg8);
        __builder.AddComponentParameter(__seq9, "Value", __arg9);
        __builder.AddComponentParameter(__seq10, "ValueChanged", (object)__arg10);
        __builder.AddComponentParameter(__seq11, "ValueExpression", (object)__arg11);
        __builder.CloseComponent();
        }
        public static void CreateRadzenDatePicker_3<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, global::System.Object __arg1, int __seq2, global::System.String __arg2, int __seq3, global::System.Object __arg3, int __seq4, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg4, int __seq5, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg5)
        {
        __builder.OpenComponent<global::Radzen.Blazor.RadzenDatePicker<TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "DateFormat", (object)__arg0);
        __builder.AddComponentParameter(__seq1, "style", __arg1);
        __builder.AddComponentParameter(__seq2, "Name", (object)__arg2);
        __builder.AddComponentParameter(__seq3, "Value", __arg3);
        __builder.AddComponentParameter(__seq4, "ValueChanged", (object)__arg4);
        __builder.AddComponentParameter(__seq5, "ValueExpression", (object)__arg5);
        __builder.CloseComponent();
        }
        public static void CreateRadzenDatePicker_4<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, global::System.Object __arg1, int __seq2, global::System.String __arg2, int __seq3, global::System.Object __arg3, int __seq4, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg4, int __seq5, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg5)
        {
        __builder.OpenComponent<global::Radzen.Blazor.RadzenDatePicker<TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "DateFormat", (object)__arg0);
        __builder.AddComponentParameter(__seq1, "style", __arg1);
        __builder.AddComponentParameter(__seq2, "Name", (object)__arg2);
        __builder.AddComponentParameter(__seq3, "Value", __arg3);
        __builder.AddComponentParameter(__seq4, "ValueChanged", (object)__arg4);
        __builder.AddComponentParameter(__seq5, "ValueExpression", (object)__arg5);
        __builder.CloseComponent();
        }
        public static void CreateRadzenDropDown_5<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Collections.IEnumerable __arg0, int __seq1, global::System.String __arg1, int __seq2, global::System.String __arg2, int __seq3, bool __arg3, int __seq4, global::System.String __arg4, int __seq5, global::System.Object __arg5, int __seq6, global::System.String __arg6, int __seq7, global::System.Int32 __arg7, int __seq8, global::Microsoft.AspNetCore.Components.EventCallback<global::Radzen.LoadDataArgs> __arg8, int __seq9, global::System.Object __arg9, int __seq10, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg10, int __seq11, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg11)
        {
        __builder.OpenComponent<global::Radzen.Blazor.RadzenDropDown<TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "Data", (object)__arg0);
        __builder.AddComponentParameter(__seq1, "TextProperty", (object)__arg1);
        __builder.AddComponentParameter(__seq2, "ValueProperty", (object)__arg2);
        __builder.AddComponentParameter(__seq3, "AllowClear", (object)__arg3);
        __builder.AddComponentParameter(__seq4, "Placeholder", (object)__arg4);
        __builder.AddComponentParameter(__seq5, "style", __arg5);
        __builder.AddComponentParameter(__seq6, "Name", (object)__arg6);
        __builder.AddComponentParameter(__seq7, "Count", (object)__arg7);
        __builder.AddComponentParameter(__seq8, "LoadData", (object)__arg8);
        __builder.AddComponentParameter(__seq9, "Value", __arg9);
        __builder.AddComponentParameter(__seq10, "ValueChanged", (object)__arg10);
        __builder.AddComponentParameter(__seq11, "ValueExpression", (object)__arg11);
        __builder.CloseComponent();
        }
    }
}
