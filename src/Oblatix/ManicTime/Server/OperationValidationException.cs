using System;

namespace Oblatix.ManicTime.Server;

public class OperationValidationException(string message) : Exception(message);
