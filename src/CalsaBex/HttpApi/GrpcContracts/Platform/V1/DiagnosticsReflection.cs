#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace CalsaBex.HttpApi.GrpcContracts.Platform.V1 {

  /// <summary>Holder for reflection information generated from tallatia/platform/v1/diagnostics.proto</summary>
  public static partial class DiagnosticsReflection {

    #region Descriptor
    /// <summary>File descriptor for tallatia/platform/v1/diagnostics.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // The getter only returns the cached field. C# runs the static constructor before the first
      // access to any static member, so the first call builds the descriptor and later calls reuse
      // it. If the constructor threw, every access here throws TypeInitializationException instead
      // of returning null.
      get { return descriptor; }
    }
    /// <summary>
    /// This field is written only by the static constructor and never replaced afterwards, so every
    /// caller shares the same FileDescriptor instance.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The runtime runs this constructor exactly once per type, even when several threads touch
    /// Descriptor at the same time. The steps must stay in order: the bytes are decoded first, then
    /// the dependency descriptor and the type table are attached when the descriptor is built.
    /// </summary>
    static DiagnosticsReflection() {
      // The quoted fragments are joined in their listed order and then decoded into the serialized
      // file descriptor that FromGeneratedCode parses. Reordering, dropping or editing any
      // fragment changes or corrupts those bytes. A string that is not valid base64 makes
      // FromBase64String throw FormatException, which surfaces as a failed type initialization.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "CiZoYWdpY29kZS9wbGF0Zm9ybS92MS9kaWFnbm9zdGljcy5wcm90bxIUaGFn",
            "aWNvZGUucGxhdGZvcm0udjEaH2dvb2dsZS9wcm90b2J1Zi90aW1lc3RhbXAu",
            "cHJvdG8iGgoYR2V0R2xvYmFsQ291bnRlcnNSZXF1ZXN0IlsKGUdldEdsb2Jh",
            "bENvdW50ZXJzUmVzcG9uc2USPgoGcmVzdWx0GAEgASgLMi4uaGFnaWNvZGUu",
            "cGxhdGZvcm0udjEuR2xvYmFsQ291bnRlclNuYXBzaG90RHRvIh0KG0dldENv",
            "bmN1cnJlbmN5U3RhdHVzUmVxdWVzdCJaChxHZXRDb25jdXJyZW5jeVN0YXR1",
            "c1Jlc3BvbnNlEjoKBnJlc3VsdBgBIAEoCzIqLmhhZ2ljb2RlLnBsYXRmb3Jt",
            "LnYxLkNvbmN1cnJlbmN5U3RhdHVzRHRvIhwKGkdldENvbmN1cnJlbmN5TGlt",
            "aXRSZXF1ZXN0Ii0KG0dldENvbmN1cnJlbmN5TGltaXRSZXNwb25zZRIOCgZy",
            "ZXN1bHQYASABKAUiJQojQWN0aXZhdGVDb25jdXJyZW5jeU92ZXJjbG9ja1Jl",
            "cXVlc3QicgokQWN0aXZhdGVDb25jdXJyZW5jeU92ZXJjbG9ja1Jlc3BvbnNl",
            "EkoKBnJlc3VsdBgBIAEoCzI6LmhhZ2ljb2RlLnBsYXRmb3JtLnYxLkNvbmN1",
            "cnJlbmN5T3ZlcmNsb2NrVHJpZ2dlclJlc3VsdER0byI5ChdHZXREbGNEZWJ1",
            "Z1N0YXRlUmVxdWVzdBITCgZkbGNfaWQYASABKAlIAIgBAUIJCgdfZGxjX2lk",
            "IlIKGEdldERsY0RlYnVnU3RhdGVSZXNwb25zZRI2CgZyZXN1bHQYASABKAsy",
            "Ji5oYWdpY29kZS5wbGF0Zm9ybS52MS5EbGNEZWJ1Z1N0YXRlRHRvIl8KGlVw",
            "ZGF0ZURsY0RlYnVnU3RhdGVSZXF1ZXN0EkEKBGJvZHkYASABKAsyMy5oYWdp",
            "Y29kZS5wbGF0Zm9ybS52MS5VcGRhdGVEbGNEZWJ1Z1N0YXRlUmVxdWVzdER0",
            "byJVChtVcGRhdGVEbGNEZWJ1Z1N0YXRlUmVzcG9uc2USNgoGcmVzdWx0GAEg",
            "ASgLMiYuaGFnaWNvZGUucGxhdGZvcm0udjEuRGxjRGVidWdTdGF0ZUR0byIa",
            "ChhHZXRIYWdpcG93ZXJEZWJ1Z1JlcXVlc3QiWQoZR2V0SGFnaXBvd2VyRGVi",
            "dWdSZXNwb25zZRI8CgZyZXN1bHQYASABKAsyLC5oYWdpY29kZS5wbGF0Zm9y",
            "bS52MS5IYWdpcG93ZXJEZWJ1Z1N0YXRlRHRvImYKG1VwZGF0ZUhhZ2lwb3dl",
            "ckRlYnVnUmVxdWVzdBJHCgRib2R5GAEgASgLMjkuaGFnaWNvZGUucGxhdGZv",
            "cm0udjEuVXBkYXRlSGFnaXBvd2VyRGVidWdTdGF0ZVJlcXVlc3REdG8iXAoc",
            "VXBkYXRlSGFnaXBvd2VyRGVidWdSZXNwb25zZRI8CgZyZXN1bHQYASABKAsy",
            "LC5oYWdpY29kZS5wbGF0Zm9ybS52MS5IYWdpcG93ZXJEZWJ1Z1N0YXRlRHRv",
            "IuQDChhHbG9iYWxDb3VudGVyU25hcHNob3REdG8SHQoVcHJvamVjdF9jcmVh",
            "dGVkX2NvdW50GAEgASgDEh0KFXNlc3Npb25fY3JlYXRlZF9jb3VudBgCIAEo",
            "AxIeChZzZXNzaW9uX2FyY2hpdmVkX2NvdW50GAMgASgDEh0KFXNlc3Npb25f",
            "ZGVsZXRlZF9jb3VudBgEIAEoAxIgChhwcm9wb3NhbF9vcHRpbWl6ZWRfY291",
            "bnQYBSABKAMSIAoYcHJvcG9zYWxfZ2VuZXJhdGVkX2NvdW50GAYgASgDEh8K",
            "F3Byb3Bvc2FsX2V4ZWN1dGVkX2NvdW50GAcgASgDEh8KF3Byb3Bvc2FsX2Fy",
            "Y2hpdmVkX2NvdW50GAggASgDEhkKEXRva2VuX2lucHV0X3RvdGFsGAkgASgD",
            "EiAKGHRva2VuX2NhY2hlZF9pbnB1dF90b3RhbBgKIAEoAxIaChJ0b2tlbl9v",
            "dXRwdXRfdG90YWwYCyABKAMSIQoZdG9rZW5fY2FjaGVkX291dHB1dF90b3Rh",
            "bBgMIAEoAxI0ChBsYXN0X3VwZGF0ZWRfdXRjGA0gASgLMhouZ29vZ2xlLnBy",
            "b3RvYnVmLlRpbWVzdGFtcBITCgt0b2tlbl90b3RhbBgOIAEoAyLOAwoSQ2hh",
            "dEhlcm9TdW1tYXJ5RHRvEg8KB2hlcm9faWQYASABKAkSDAoEbmFtZRgCIAEo",
            "CRIYCgtkZXNjcmlwdGlvbhgDIAEoCUgAiAEBEhEKBGljb24YBCABKAlIAYgB",
            "ARIVCg1leGVjdXRvcl90eXBlGAUgASgJEhkKDGFnZW50X2NsaV9pZBgGIAEo",
            "CUgCiAEBEhsKDmFnZW50X2NsaV9uYW1lGAcgASgJSAOIAQESGwoOYWdlbnRf",
            "Y2xpX2ljb24YCCABKAlIBIgBARIVCghtb2RlbF9pZBgJIAEoCUgFiAEBEhcK",
            "Cm1vZGVsX25hbWUYCiABKAlIBogBARIXCgptb2RlbF9pY29uGAsgASgJSAeI",
            "AQESIgoVc2Vjb25kYXJ5X21vZGVsX2xhYmVsGAwgASgJSAiIAQFCDgoMX2Rl",
            "c2NyaXB0aW9uQgcKBV9pY29uQg8KDV9hZ2VudF9jbGlfaWRCEQoPX2FnZW50",
            "X2NsaV9uYW1lQhEKD19hZ2VudF9jbGlfaWNvbkILCglfbW9kZWxfaWRCDQoL",
            "X21vZGVsX25hbWVCDQoLX21vZGVsX2ljb25CGAoWX3NlY29uZGFyeV9tb2Rl",
            "bF9sYWJlbCJfChRTdGFnZUV4ZWN1dG9ySW5mb0R0bxIVCg1wcm92aWRlcl90",
            "eXBlGAEgASgJEjAKDGxhc3RfdXBkYXRlZBgCIAEoCzIaLmdvb2dsZS5wcm90",
            "b2J1Zi5UaW1lc3RhbXAivAIKFVN0YWdlSGVyb1NlbGVjdGlvbkR0bxIRCglz",
            "dGFnZV9rZXkYASABKAkSEgoKc2NyaXB0X2tleRgCIAEoCRIVCg1zY2VuYXJp",
            "b19uYW1lGAMgASgJEhQKB2hlcm9faWQYBCABKAlIAIgBARIWCgloZXJvX25h",
            "bWUYBSABKAlIAYgBARIWCgloZXJvX2ljb24YBiABKAlIAogBARIVCg1leGVj",
            "dXRvcl90eXBlGAcgASgJEhUKDXVzZWRfZmFsbGJhY2sYCCABKAgSGAoQc2Vs",
            "ZWN0aW9uX3NvdXJjZRgJIAEoCRIvCgtzZWxlY3RlZF9hdBgKIAEoCzIaLmdv",
            "b2dsZS5wcm90b2J1Zi5UaW1lc3RhbXBCCgoIX2hlcm9faWRCDAoKX2hlcm9f",
            "bmFtZUIMCgpfaGVyb19pY29uIt8EChFTZXNzaW9uU3VtbWFyeUR0bxISCgpz",
            "ZXNzaW9uX2lkGAEgASgJEg0KBXRpdGxlGAIgASgJEg4KBnN0YXR1cxgDIAEo",
            "CRIRCglpc19hY3RpdmUYBCABKAgSHwoSY2hhdF9leGVjdXRvcl90eXBlGAUg",
            "ASgJSACIAQESOwoJY2hhdF9oZXJvGAYgASgLMiguaGFnaWNvZGUucGxhdGZv",
            "cm0udjEuQ2hhdEhlcm9TdW1tYXJ5RHRvElkKEnN0YWdlX2V4ZWN1dG9yX21h",
            "cBgHIAMoCzI9LmhhZ2ljb2RlLnBsYXRmb3JtLnYxLlNlc3Npb25TdW1tYXJ5",
            "RHRvLlN0YWdlRXhlY3V0b3JNYXBFbnRyeRJkChhzdGFnZV9oZXJvX3NlbGVj",
            "dGlvbl9tYXAYCCADKAsyQi5oYWdpY29kZS5wbGF0Zm9ybS52MS5TZXNzaW9u",
            "U3VtbWFyeUR0by5TdGFnZUhlcm9TZWxlY3Rpb25NYXBFbnRyeRpjChVTdGFn",
            "ZUV4ZWN1dG9yTWFwRW50cnkSCwoDa2V5GAEgASgJEjkKBXZhbHVlGAIgASgL",
            "MiouaGFnaWNvZGUucGxhdGZvcm0udjEuU3RhZ2VFeGVjdXRvckluZm9EdG86",
            "AjgBGmkKGlN0YWdlSGVyb1NlbGVjdGlvbk1hcEVudHJ5EgsKA2tleRgBIAEo",
            "CRI6CgV2YWx1ZRgCIAEoCzIrLmhhZ2ljb2RlLnBsYXRmb3JtLnYxLlN0YWdl",
            "SGVyb1NlbGVjdGlvbkR0bzoCOAFCFQoTX2NoYXRfZXhlY3V0b3JfdHlwZSKS",
            "CAoUQ29uY3VycmVuY3lTdGF0dXNEdG8SHAoUY3VycmVudF9hY3RpdmVfY291",
            "bnQYASABKAUSHAoUbWF4X2NvbmN1cnJlbnRfbGltaXQYAiABKAUSEwoLaGFz",
            "X2xpY2Vuc2UYAyABKAgSQAoPYWN0aXZlX3Nlc3Npb25zGAQgAygLMicuaGFn",
            "aWNvZGUucGxhdGZvcm0udjEuU2Vzc2lvblN1bW1hcnlEdG8SKQocZWZmZWN0",
            "aXZlX2NvbmN1cnJlbmN5X3NvdXJjZRgFIAEoCUgAiAEBEnQKHmVmZmVjdGl2",
            "ZV9jb25jdXJyZW5jeV9tZXRhZGF0YRgGIAMoCzJMLmhhZ2ljb2RlLnBsYXRm",
            "b3JtLnYxLkNvbmN1cnJlbmN5U3RhdHVzRHRvLkVmZmVjdGl2ZUNvbmN1cnJl",
            "bmN5TWV0YWRhdGFFbnRyeRIdChViYXNlX2NvbmN1cnJlbnRfbGltaXQYByAB",
            "KAUSIgoaZWZmZWN0aXZlX2NvbmN1cnJlbnRfbGltaXQYCCABKAUSGwoTaXNf",
            "b3ZlcmNsb2NrX2FjdGl2ZRgJIAEoCBIeChZvdmVyY2xvY2tfYm9vc3RfYW1v",
            "dW50GAogASgFEj4KGm92ZXJjbG9ja19hY3RpdmVfdW50aWxfdXRjGAsgASgL",
            "MhouZ29vZ2xlLnByb3RvYnVmLlRpbWVzdGFtcBJAChxvdmVyY2xvY2tfY29v",
            "bGRvd25fdW50aWxfdXRjGAwgASgLMhouZ29vZ2xlLnByb3RvYnVmLlRpbWVz",
            "dGFtcBIdChVvdmVyY2xvY2tfdG90YWxfY291bnQYDSABKAUSHQoVY2FuX3Ry",
            "aWdnZXJfb3ZlcmNsb2NrGA4gASgIEisKHm92ZXJjbG9ja19kaXNhYmxlZF9y",
            "ZWFzb25fY29kZRgPIAEoCUgBiAEBEiIKGnNob3dfdHVyYm9fZW5naW5lX2d1",
            "aWRhbmNlGBAgASgIEi4KIXR1cmJvX2VuZ2luZV9ndWlkYW5jZV9wcm9kdWN0",
            "X2tleRgRIAEoCUgCiAEBEi8KInR1cmJvX2VuZ2luZV9ndWlkYW5jZV9wcm9k",
            "dWN0X3R5cGUYEiABKAlIA4gBARpDCiFFZmZlY3RpdmVDb25jdXJyZW5jeU1l",
            "dGFkYXRhRW50cnkSCwoDa2V5GAEgASgJEg0KBXZhbHVlGAIgASgJOgI4AUIf",
            "Ch1fZWZmZWN0aXZlX2NvbmN1cnJlbmN5X3NvdXJjZUIhCh9fb3ZlcmNsb2Nr",
            "X2Rpc2FibGVkX3JlYXNvbl9jb2RlQiQKIl90dXJib19lbmdpbmVfZ3VpZGFu",
            "Y2VfcHJvZHVjdF9rZXlCJQojX3R1cmJvX2VuZ2luZV9ndWlkYW5jZV9wcm9k",
            "dWN0X3R5cGUihQIKHENvbmN1cnJlbmN5T3ZlcmNsb2NrU3RhdGVEdG8SEwoL",
            "dG90YWxfY291bnQYASABKAUSOQoVbGFzdF9hY3RpdmF0ZWRfYXRfdXRjGAIg",
            "ASgLMhouZ29vZ2xlLnByb3RvYnVmLlRpbWVzdGFtcBI0ChBhY3RpdmVfdW50",
            "aWxfdXRjGAMgASgLMhouZ29vZ2xlLnByb3RvYnVmLlRpbWVzdGFtcBI2ChJj",
            "b29sZG93bl91bnRpbF91dGMYBCABKAsyGi5nb29nbGUucHJvdG9idWYuVGlt",
            "ZXN0YW1wEhQKDGJvb3N0X2Ftb3VudBgFIAEoBRIRCglpc19hY3RpdmUYBiAB",
            "KAgi4gEKJENvbmN1cnJlbmN5T3ZlcmNsb2NrVHJpZ2dlclJlc3VsdER0bxIR",
            "CglhY3RpdmF0ZWQYASABKAgSGAoLcmVhc29uX2NvZGUYAiABKAlIAIgBARJB",
            "CgVzdGF0ZRgDIAEoCzIyLmhhZ2ljb2RlLnBsYXRmb3JtLnYxLkNvbmN1cnJl",
            "bmN5T3ZlcmNsb2NrU3RhdGVEdG8SOgoGc3RhdHVzGAQgASgLMiouaGFnaWNv",
            "ZGUucGxhdGZvcm0udjEuQ29uY3VycmVuY3lTdGF0dXNEdG9CDgoMX3JlYXNv",
            "bl9jb2RlIpwGChdEbGNJbnN0YWxsYXRpb25TdGF0ZUR0bxIOCgZkbGNfaWQY",
            "ASABKAkSFAoMZGlzcGxheV9uYW1lGAIgASgJEhQKDGlzX2luc3RhbGxlZBgD",
            "IAEoCBISCgppc19lbmFibGVkGAQgASgIEhMKC2lzX3ZlcmlmaWVkGAUgASgI",
            "EhYKCWlzX2FjdGl2ZRgGIAEoCEgAiAEBEg4KBnN0YXR1cxgHIAEoCRIXCg9s",
            "aWZlY3ljbGVfc3RhdGUYCCABKAkSGwoOZmFpbHVyZV9yZWFzb24YCSABKAlI",
            "AYgBARIeChFob3N0X2lzX2luc3RhbGxlZBgKIAEoCEgCiAEBEhwKD2hvc3Rf",
            "aXNfZW5hYmxlZBgLIAEoCEgDiAEBEh0KEGhvc3RfaXNfdmVyaWZpZWQYDCAB",
            "KAhIBIgBARIbCg5ob3N0X2lzX2FjdGl2ZRgNIAEoCEgFiAEBEhgKC2hvc3Rf",
            "c3RhdHVzGA4gASgJSAaIAQESIQoUaG9zdF9saWZlY3ljbGVfc3RhdGUYDyAB",
            "KAlIB4gBARIgChNob3N0X2ZhaWx1cmVfcmVhc29uGBAgASgJSAiIAQESJQoY",
            "ZGlzYWJsZV9vdmVycmlkZV9hcHBsaWVkGBEgASgISAmIAQESHAoPb3ZlcnJp",
            "ZGVfc291cmNlGBIgASgJSAqIAQESOwoXb3ZlcnJpZGVfdXBkYXRlZF9hdF91",
            "dGMYEyABKAsyGi5nb29nbGUucHJvdG9idWYuVGltZXN0YW1wQgwKCl9pc19h",
            "Y3RpdmVCEQoPX2ZhaWx1cmVfcmVhc29uQhQKEl9ob3N0X2lzX2luc3RhbGxl",
            "ZEISChBfaG9zdF9pc19lbmFibGVkQhMKEV9ob3N0X2lzX3ZlcmlmaWVkQhEK",
            "D19ob3N0X2lzX2FjdGl2ZUIOCgxfaG9zdF9zdGF0dXNCFwoVX2hvc3RfbGlm",
            "ZWN5Y2xlX3N0YXRlQhYKFF9ob3N0X2ZhaWx1cmVfcmVhc29uQhsKGV9kaXNh",
            "YmxlX292ZXJyaWRlX2FwcGxpZWRCEgoQX292ZXJyaWRlX3NvdXJjZSKUAwoQ",
            "RGxjRGVidWdTdGF0ZUR0bxIOCgZkbGNfaWQYASABKAkSEwoLaXNfZGlzYWJs",
            "ZWQYAiABKAgSMgoOdXBkYXRlZF9hdF91dGMYAyABKAsyGi5nb29nbGUucHJv",
            "dG9idWYuVGltZXN0YW1wEhMKBnNvdXJjZRgEIAEoCUgAiAEBEkMKDGFjY2Vz",
            "c19zdGF0ZRgFIAEoCzItLmhhZ2ljb2RlLnBsYXRmb3JtLnYxLkRsY0luc3Rh",
            "bGxhdGlvblN0YXRlRHRvEhIKCmlzX2VuYWJsZWQYBiABKAgSHwoXZGlzYWJs",
            "ZV9vdmVycmlkZV9hY3RpdmUYByABKAgSOwoXb3ZlcnJpZGVfdXBkYXRlZF9h",
            "dF91dGMYCCABKAsyGi5nb29nbGUucHJvdG9idWYuVGltZXN0YW1wEhwKD292",
            "ZXJyaWRlX3NvdXJjZRgJIAEoCUgBiAEBEh4KFmVuYWJsZV9vdmVycmlkZV9h",
            "Y3RpdmUYCiABKAhCCQoHX3NvdXJjZUISChBfb3ZlcnJpZGVfc291cmNlItIB",
            "Ch1VcGRhdGVEbGNEZWJ1Z1N0YXRlUmVxdWVzdER0bxITCgZkbGNfaWQYASAB",
            "KAlIAIgBARIYCgtpc19kaXNhYmxlZBgCIAEoCEgBiAEBEhcKCmlzX2VuYWJs",
            "ZWQYAyABKAhIAogBARIfChdkaXNhYmxlX292ZXJyaWRlX2FjdGl2ZRgEIAEo",
            "CBIeChZlbmFibGVfb3ZlcnJpZGVfYWN0aXZlGAUgASgIQgkKB19kbGNfaWRC",
            "DgoMX2lzX2Rpc2FibGVkQg0KC19pc19lbmFibGVkIs4BChZIYWdpcG93ZXJE",
            "ZWJ1Z1N0YXRlRHRvEg8KB2VuYWJsZWQYASABKAgSFgoOcHVibGljX2JhbGFu",
            "Y2UYAiABKAMSFQoNdG90YWxfYmFsYW5jZRgDIAEoAxIfChdtaW5pbXVtX2Fs",
            "bG93ZWRfYmFsYW5jZRgEIAEoAxIfChdtYXhpbXVtX2FsbG93ZWRfYmFsYW5j",
            "ZRgFIAEoAxIyCg51cGRhdGVkX2F0X3V0YxgGIAEoCzIaLmdvb2dsZS5wcm90",
            "b2J1Zi5UaW1lc3RhbXAiPQojVXBkYXRlSGFnaXBvd2VyRGVidWdTdGF0ZVJl",
            "cXVlc3REdG8SFgoOcHVibGljX2JhbGFuY2UYASABKAMygQgKEkRpYWdub3N0",
            "aWNzU2VydmljZRJ0ChFHZXRHbG9iYWxDb3VudGVycxIuLmhhZ2ljb2RlLnBs",
            "YXRmb3JtLnYxLkdldEdsb2JhbENvdW50ZXJzUmVxdWVzdBovLmhhZ2ljb2Rl",
            "LnBsYXRmb3JtLnYxLkdldEdsb2JhbENvdW50ZXJzUmVzcG9uc2USfQoUR2V0",
            "Q29uY3VycmVuY3lTdGF0dXMSMS5oYWdpY29kZS5wbGF0Zm9ybS52MS5HZXRD",
            "b25jdXJyZW5jeVN0YXR1c1JlcXVlc3QaMi5oYWdpY29kZS5wbGF0Zm9ybS52",
            "MS5HZXRDb25jdXJyZW5jeVN0YXR1c1Jlc3BvbnNlEnoKE0dldENvbmN1cnJl",
            "bmN5TGltaXQSMC5oYWdpY29kZS5wbGF0Zm9ybS52MS5HZXRDb25jdXJyZW5j",
            "eUxpbWl0UmVxdWVzdBoxLmhhZ2ljb2RlLnBsYXRmb3JtLnYxLkdldENvbmN1",
            "cnJlbmN5TGltaXRSZXNwb25zZRKVAQocQWN0aXZhdGVDb25jdXJyZW5jeU92",
            "ZXJjbG9jaxI5LmhhZ2ljb2RlLnBsYXRmb3JtLnYxLkFjdGl2YXRlQ29uY3Vy",
            "cmVuY3lPdmVyY2xvY2tSZXF1ZXN0GjouaGFnaWNvZGUucGxhdGZvcm0udjEu",
            "QWN0aXZhdGVDb25jdXJyZW5jeU92ZXJjbG9ja1Jlc3BvbnNlEnEKEEdldERs",
            "Y0RlYnVnU3RhdGUSLS5oYWdpY29kZS5wbGF0Zm9ybS52MS5HZXREbGNEZWJ1",
            "Z1N0YXRlUmVxdWVzdBouLmhhZ2ljb2RlLnBsYXRmb3JtLnYxLkdldERsY0Rl",
            "YnVnU3RhdGVSZXNwb25zZRJ6ChNVcGRhdGVEbGNEZWJ1Z1N0YXRlEjAuaGFn",
            "aWNvZGUucGxhdGZvcm0udjEuVXBkYXRlRGxjRGVidWdTdGF0ZVJlcXVlc3Qa",
            "MS5oYWdpY29kZS5wbGF0Zm9ybS52MS5VcGRhdGVEbGNEZWJ1Z1N0YXRlUmVz",
            "cG9uc2USdAoRR2V0SGFnaXBvd2VyRGVidWcSLi5oYWdpY29kZS5wbGF0Zm9y",
            "bS52MS5HZXRIYWdpcG93ZXJEZWJ1Z1JlcXVlc3QaLy5oYWdpY29kZS5wbGF0",
            "Zm9ybS52MS5HZXRIYWdpcG93ZXJEZWJ1Z1Jlc3BvbnNlEn0KFFVwZGF0ZUhh",
            "Z2lwb3dlckRlYnVnEjEuaGFnaWNvZGUucGxhdGZvcm0udjEuVXBkYXRlSGFn",
            "aXBvd2VyRGVidWdSZXF1ZXN0GjIuaGFnaWNvZGUucGxhdGZvcm0udjEuVXBk",
            "YXRlSGFnaXBvd2VyRGVidWdSZXNwb25zZUIqqgInUENvZGUuSHR0cEFwaS5H",
            "cnBjQ29udHJhY3RzLlBsYXRmb3JtLlYxYgZwcm90bzM="));
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Google.Protobuf.WellKnownTypes.TimestampReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.GetGlobalCountersRequest), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.GetGlobalCountersRequest.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.GetGlobalCountersResponse), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.GetGlobalCountersResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.GetConcurrencyStatusRequest), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.GetConcurrencyStatusRequest.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.GetConcurrencyStatusResponse), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.GetConcurrencyStatusResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.GetConcurrencyLimitRequest), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.GetConcurrencyLimitRequest.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.GetConcurrencyLimitResponse), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.GetConcurrencyLimitResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.ActivateConcurrencyOverclockRequest), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.ActivateConcurrencyOverclockRequest.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.ActivateConcurrencyOverclockResponse), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.ActivateConcurrencyOverclockResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.GetDlcDebugStateRequest), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.GetDlcDebugStateRequest.Parser, new[]{ "DlcId" }, new[]{ "DlcId" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.GetDlcDebugStateResponse), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.GetDlcDebugStateResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.UpdateDlcDebugStateRequest), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.UpdateDlcDebugStateRequest.Parser, new[]{ "Body" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.UpdateDlcDebugStateResponse), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.UpdateDlcDebugStateResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.GetQuavazoDebugRequest), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.GetQuavazoDebugRequest.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.GetQuavazoDebugResponse), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.GetQuavazoDebugResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.UpdateQuavazoDebugRequest), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.UpdateQuavazoDebugRequest.Parser, new[]{ "Body" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.UpdateQuavazoDebugResponse), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.UpdateQuavazoDebugResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.GlobalCounterSnapshotDto), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.GlobalCounterSnapshotDto.Parser, new[]{ "ProjectCreatedCount", "SessionCreatedCount", "SessionArchivedCount", "SessionDeletedCount", "ProposalOptimizedCount", "ProposalGeneratedCount", "ProposalExecutedCount", "ProposalArchivedCount", "TokenInputTotal", "TokenCachedInputTotal", "TokenOutputTotal", "TokenCachedOutputTotal", "LastUpdatedUtc", "TokenTotal" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.ChatHeroSummaryDto), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.ChatHeroSummaryDto.Parser, new[]{ "HeroId", "Name", "Description", "Icon", "ExecutorType", "AgentCliId", "AgentCliName", "AgentCliIcon", "ModelId", "ModelName", "ModelIcon", "SecondaryModelLabel" }, new[]{ "Description", "Icon", "AgentCliId", "AgentCliName", "AgentCliIcon", "ModelId", "ModelName", "ModelIcon", "SecondaryModelLabel" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.StageExecutorInfoDto), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.StageExecutorInfoDto.Parser, new[]{ "ProviderType", "LastUpdated" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.StageHeroSelectionDto), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.StageHeroSelectionDto.Parser, new[]{ "StageKey", "ScriptKey", "ScenarioName", "HeroId", "HeroName", "HeroIcon", "ExecutorType", "UsedFallback", "SelectionSource", "SelectedAt" }, new[]{ "HeroId", "HeroName", "HeroIcon" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.SessionSummaryDto), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.SessionSummaryDto.Parser, new[]{ "SessionId", "Title", "Status", "IsActive", "ChatExecutorType", "ChatHero", "StageExecutorMap", "StageHeroSelectionMap" }, new[]{ "ChatExecutorType" }, null, null, new pbr::GeneratedClrTypeInfo[] { null, null, }),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.ConcurrencyStatusDto), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.ConcurrencyStatusDto.Parser, new[]{ "CurrentActiveCount", "MaxConcurrentLimit", "HasLicense", "ActiveSessions", "EffectiveConcurrencySource", "EffectiveConcurrencyMetadata", "BaseConcurrentLimit", "EffectiveConcurrentLimit", "IsOverclockActive", "OverclockBoostAmount", "OverclockActiveUntilUtc", "OverclockCooldownUntilUtc", "OverclockTotalCount", "CanTriggerOverclock", "OverclockDisabledReasonCode", "ShowTurboEngineGuidance", "TurboEngineGuidanceProductKey", "TurboEngineGuidanceProductType" }, new[]{ "EffectiveConcurrencySource", "OverclockDisabledReasonCode", "TurboEngineGuidanceProductKey", "TurboEngineGuidanceProductType" }, null, null, new pbr::GeneratedClrTypeInfo[] { null, }),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.ConcurrencyOverclockStateDto), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.ConcurrencyOverclockStateDto.Parser, new[]{ "TotalCount", "LastActivatedAtUtc", "ActiveUntilUtc", "CooldownUntilUtc", "BoostAmount", "IsActive" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.ConcurrencyOverclockTriggerResultDto), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.ConcurrencyOverclockTriggerResultDto.Parser, new[]{ "Activated", "ReasonCode", "State", "Status" }, new[]{ "ReasonCode" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.DlcInstallationStateDto), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.DlcInstallationStateDto.Parser, new[]{ "DlcId", "DisplayName", "IsInstalled", "IsEnabled", "IsVerified", "IsActive", "Status", "LifecycleState", "FailureReason", "HostIsInstalled", "HostIsEnabled", "HostIsVerified", "HostIsActive", "HostStatus", "HostLifecycleState", "HostFailureReason", "DisableOverrideApplied", "OverrideSource", "OverrideUpdatedAtUtc" }, new[]{ "IsActive", "FailureReason", "HostIsInstalled", "HostIsEnabled", "HostIsVerified", "HostIsActive", "HostStatus", "HostLifecycleState", "HostFailureReason", "DisableOverrideApplied", "OverrideSource" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.DlcDebugStateDto), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.DlcDebugStateDto.Parser, new[]{ "DlcId", "IsDisabled", "UpdatedAtUtc", "Source", "AccessState", "IsEnabled", "DisableOverrideActive", "OverrideUpdatedAtUtc", "OverrideSource", "EnableOverrideActive" }, new[]{ "Source", "OverrideSource" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.UpdateDlcDebugStateRequestDto), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.UpdateDlcDebugStateRequestDto.Parser, new[]{ "DlcId", "IsDisabled", "IsEnabled", "DisableOverrideActive", "EnableOverrideActive" }, new[]{ "DlcId", "IsDisabled", "IsEnabled" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.QuavazoDebugStateDto), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.QuavazoDebugStateDto.Parser, new[]{ "Enabled", "PublicBalance", "TotalBalance", "MinimumAllowedBalance", "MaximumAllowedBalance", "UpdatedAtUtc" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.UpdateQuavazoDebugStateRequestDto), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.UpdateQuavazoDebugStateRequestDto.Parser, new[]{ "PublicBalance" }, null, null, null, null)
          }));
    }
    #endregion

  }
}

#endregion Designer generated code
