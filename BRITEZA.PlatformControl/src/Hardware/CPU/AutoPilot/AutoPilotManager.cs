/*
 * Drives a per-tick power controller: a caller feeds SystemMetrics snapshots into AutoPilot, which
 * keeps rolling FPS and frame-time histories. Every sixteenth tick that has FPS picks a decision,
 * either from AutopilotClient.GetAITDPAsync or, when that returns the ha.ir.gb() value, from
 * EvaluateFallbackDecision. It then usually moves TDP by one unit inside tdpMin..tdpMax and writes
 * it through PerformanceManager.SetTDP. All state is static and shared: Start or StartAsync must
 * find a processor before StartAutoPilot will arm the loop, and StopAutoPilot and Stop undo those
 * steps. Power-source changes, confirmed over two readings, narrow or restore the TDP ceiling and
 * frame limit, and UpdateRefreshRate changes the display rate only on AC after a long stable FPS
 * run.
 */
using System.Windows.Forms;
using LibreHardwareMonitor.Hardware;
using BRITEZA.PlatformControl.AutoPilot;
using BRITEZA.PlatformControl.Devices;
using BRITEZA.PlatformControl.Hardware.GPU;
using BRITEZA.PlatformControl.Interface;
using BRITEZA.PlatformControl.Logging;
using BRITEZA.PlatformControl.Metrics;
using BRITEZA.PlatformControl.Performance;
using BRITEZA.PlatformControl.Processor;
using BRITEZA.PlatformControl.Settings.Profiles;

namespace BRITEZA.PlatformControl.AutoPilot
{
    public static class AutoPilotManager
    {
        /// <summary>Indica se o processador foi inicializado com êxito</summary>
        private static bool started = false;
        /// <summary>
        /// Set by Start or StartAsync from ProcessorManager; a null result leaves started false,
        /// and Stop clears it.
        /// </summary>
        private static IProcessor processor;
        /// <summary>Nome do processador para inclusão no log de atividades do app.</summary>
        private static string PROCESSADOR = ha.ir.dA();
        /// <summary>Dispositivo detectado</summary>
        private static string detectedDevice = ha.ir.aW();
        /// <summary>Referencia ao Computer da biblioteca LibreHardwareMonitorLib para leitura dos sensores de hardware</summary>
        public static Computer computer;
        /// <summary>Flag de controle do AutoPilot: 0=false, 1=true</summary>
        private static int startedAutoPilot_flag = 0;
        /// <summary>Número de ciclos entre avaliações do AutoPilot</summary>
        private const int AP_EVALUATION_INTERVAL = 16;
        /// <summary>Valor acima do qual o contador de ciclos é reiniciado</summary>
        private const int AP_COUNTER_RESET = 15;
        /// <summary>Valor de TDP calculado pelo AutoPilotManager</summary>
        private static double aiTDP;
        /// <summary>Ultimo valor de TDP aplicado pelo AutoPilotManager</summary>
        private static double lastAIChangedTDP;
        /// <summary>TDP salvo antes de entrar no estado ocioso</summary>
        private static double tdpBeforeIdle;
        /// <summary>Menor TDP aplicado, usado como referência nas reduções</summary>
        private static double aiTargetTDP;
        /// <summary>Maior TDP observado, usado como referência nos aumentos</summary>
        private static double lastTdpAvailabilityHighDuringGameCantReach;
        /// <summary>Indica que o TDP salvo antes do estado ocioso deve ser restaurado</summary>
        private static bool restoreTdpAfterIdle;
        /// <summary>Valor de TDP mínimo, específico por modelo</summary>
        private static double tdpMin;
        /// <summary>Valor de TDP máximo, específico por modelo</summary>
        private static double tdpMax;
        /// <summary>Valor de TDP intermediário, específico por modelo</summary>
        private static double tdpMid;
        /// <summary>
        /// Smoothed FPS from the previous evaluation cycle; 0 marks the first cycle, so fpsChange
        /// and tdpChange are forced to 0 then. StartAutoPilot resets it to 0.
        /// </summary>
        private static double previousAverageFpsRead;
        /// <summary>
        /// Counts AutoPilot ticks that got past the hook check; evaluation runs when it equals
        /// AP_EVALUATION_INTERVAL (16), and it drops to 0 once above AP_COUNTER_RESET (15), giving
        /// one evaluation per 16 ticks with FPS.
        /// </summary>
        private static int frameRateCounter;
        /// <summary>
        /// Last 10 on-screen FPS samples, oldest dropped first; its average is sent to
        /// GetAITDPAsync.
        /// </summary>
        private static List<double> fpsList = new List<double>();
        /// <summary>
        /// Last 10 off-screen FPS samples (doubled when Afmf is set); its average avgFps becomes
        /// the reachable target when the game can't reach FPS.
        /// </summary>
        private static List<double> fromFpsList = new List<double>();
        /// <summary>
        /// Last 10 frame times; averaged on each evaluation and replaced by 1000/avgTotalFps when
        /// implausibly low.
        /// </summary>
        private static List<double> frameTimes = new List<double>();
        /// <summary>Lista de taxas de atualização disponíveis para o dispositivo detectado.</summary>
        private static List<int> framerateDomain = new List<int>();
        /// <summary>
        /// Produces avgTotalFps from each tick's on-screen FPS; that value drives the stability
        /// counters, the efficiency figure and the frame-time check.
        /// </summary>
        private static EMASmoother fpsSmoother = new EMASmoother(0.20);
        /// <summary>
        /// Advanced only inside EvaluateFallbackDecision, so it moves only on evaluation cycles
        /// that fall back to the local rules.
        /// </summary>
        private static EMASmoother fpsRatioSmoother = new EMASmoother(0.15);
        private static EMASmoother fromFpsSmoother = new EMASmoother(0.10);
        private static EMASmoother frametimeSmoother = new EMASmoother(0.10);
        /// <summary>
        /// Set after three evaluation cycles in a row in which the target looks unreachable; while
        /// true, CurrentFPSTarget holds the lowered target and the unreachable checks stop firing.
        /// Cleared by StartAutoPilot, StopAutoPilot, Stop and ResetGameCantReachFPS.
        /// </summary>
        public static bool GameCantReachFPS = false;
        /// <summary>
        /// Floored off-screen FPS average recorded when GameCantReachFPS is set; reset to 0 along
        /// with it.
        /// </summary>
        public static double GameAvgFPS = 0;
        /// <summary>
        /// Baseline avgTotalFps for the evaluation-cycle stability tracking; -1 means the next
        /// evaluation only records a baseline.
        /// </summary>
        public static double ap_lastAverageFps = -1;
        public static int ap_stableCounter = 0;
        /// <summary>
        /// Consecutive UpdateRefreshRate calls whose FPS stayed within fpsChangeThreshold of
        /// lastAverageFps; a new rate is applied once it reaches changesBeforeApply.
        /// </summary>
        private static int fpsChangeCounter = 0;
        /// <summary>
        /// Shared threshold of 60: stable calls needed before UpdateRefreshRate applies a rate, and
        /// stable evaluation cycles (ap_changeRate) needed before the GPU-bound unreachable check
        /// can fire.
        /// </summary>
        private static int changesBeforeApply = 60;
        /// <summary>
        /// FPS reference for UpdateRefreshRate; -1 makes the next call only record it.
        /// </summary>
        private static double lastAverageFps = -1;
        /// <summary>
        /// Used both by UpdateRefreshRate and by the evaluation-cycle stability check, each with a
        /// strict greater-than test.
        /// </summary>
        private static double fpsChangeThreshold = 7;       // Margem para determinar mudança significativa de FPS
        /// <summary>
        /// Decision from the previous evaluation cycle; it selects whether this cycle tracks the
        /// lowest or the highest TDP and whether a repeated step is held back.
        /// </summary>
        private static string lastDecision = ha.ir.aW();
        /// <summary>
        /// Set when the previous decision was the ha.ir.dp() value, the evaluator reports Failure
        /// and TDP equals aiTargetTDP; while set, one-step cuts are skipped. Cleared when aiTDP
        /// rises above aiTargetTDP or by ResetGameCantReachFPS.
        /// </summary>
        private static bool canIncreaseTDP = false;
        /// <summary>
        /// Set by TrackTdpPeak when the evaluator reports Failure at the recorded peak TDP; while
        /// set, one-step raises are skipped. Cleared once aiTDP drops below that peak.
        /// </summary>
        private static bool maxAtualIncreased = false;
        /// <summary>
        /// Count of evaluation cycles whose avgTotalFps stayed within fpsChangeThreshold of
        /// ap_lastAverageFps; reset to 1 whenever the baseline is moved.
        /// </summary>
        private static int ap_changeRate = 0;
        /// <summary>
        /// Counts large FPS moves and decays by one on each stable cycle; once above
        /// ap_stabilityThreshold (3), that is at 4, the baseline moves to the current average.
        /// </summary>
        private static int ap_changeRateMultiplier = 0;
        private static int ap_stabilityThreshold = 3;
        /// <summary>
        /// Consecutive evaluation cycles meeting an unreachable condition; 3 commits
        /// GameCantReachFPS, and any cycle without the condition resets it.
        /// </summary>
        private static int ap_holdCounter = 0;
        /// <summary>
        /// Time of the last fallback decision let through the cooldown; MinValue lets the first one
        /// pass.
        /// </summary>
        private static DateTime lastGpuClockIncreaseTime = DateTime.MinValue;
        /// <summary>
        /// Minimum spacing between such fallback decisions; inside it most fallback rules return
        /// the ha.ir.dq() value instead.
        /// </summary>
        private static readonly TimeSpan gpuClockIncreaseCooldown = TimeSpan.FromSeconds(5);

        public static bool StartedAutoPilot
        {
            // CompareExchange with equal values is an atomic read of the int flag, pairing with
            // the Exchange in the setter so any thread sees the latest value.
            get => Interlocked.CompareExchange(ref startedAutoPilot_flag, 0, 0) != 0;
            set => Interlocked.Exchange(ref startedAutoPilot_flag, value ? 1 : 0);
        }

        /// <summary>
        /// Ticked with each on-screen FPS; its Failure result holds back repeated TDP steps, and
        /// OnTdpChanged is called after every TDP write from this class. Built with 0.07.
        /// </summary>
        private static readonly SimpleTdpEvaluator evaluator = new SimpleTdpEvaluator(0.07);
        /// <summary>
        /// Serializes InitializeAsync so the ready flag and task are set by one caller at a time.
        /// </summary>
        private static readonly SemaphoreSlim initGate = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Set once under initGate; later InitializeAsync calls skip the completion step.
        /// </summary>
        private static volatile bool initialized;
        /// <summary>
        /// Guard for StartAsync: once set, later StartAsync calls return at once; only the
        /// no-processor path clears it.
        /// </summary>
        private static volatile bool initInProgress;
        /// <summary>
        /// Set by SetStreaming; while true and aiTDP sits at tdpMin, AutoPilot replaces it with the
        /// first silent TDP value.
        /// </summary>
        private static bool isInStreaming = false;
        /// <summary>
        /// Consecutive power readings that disagree with isOnAC; two in a row switch the mode.
        /// </summary>
        private static int powerStatusChangeCounter = 0;
        /// <summary>Indica se está rodando em modo AC</summary>
        private static bool isOnAC = false;
        /// <summary>
        /// Taxa de atualização atual aplicada no sistema (Hz)
        /// </summary>
        public static int CurrentRefreshRate
        {
            get => currentRefreshRate;
            private set => currentRefreshRate = value;
        }

        /// <summary>
        /// Taxa de atualização calculada pelo AutoPilot (Hz)
        /// </summary>
        public static int TargetRefreshRate
        {
            get => targetRefreshRate;
            private set => targetRefreshRate = value;
        }

        /// <summary>
        /// Both rates start at 60 until StartAutoPilot or UpdateRefreshRate set them.
        /// </summary>
        private static int currentRefreshRate = 60;  // Valor padrão inicial
        private static int targetRefreshRate = 60;   // Valor padrão inicial

        /// <summary>
        /// Retorna uma task que será concluída quando o dispositivo estiver pronto para uso.
        /// </summary>
        public static Task Ready => readyTcs.Task;
        /// <summary>
        /// RunContinuationsAsynchronously keeps code awaiting Ready from running inline inside
        /// TrySetResult, for example while initGate is held. Whichever of InitializeAsync or
        /// StartAsync completes it first wins; later Try calls have no effect.
        /// </summary>
        private static readonly TaskCompletionSource readyTcs = new(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>
        /// Count of 1: AutoPilot takes it without waiting and drops the tick when it is busy, so a
        /// slow GetAITDPAsync call cannot overlap the next tick.
        /// </summary>
        private static SemaphoreSlim reentrancyGate = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Set to 1 while AutoPilot holds the gate and back to 0 in its finally; with
        /// lastLoopStartUtc it records whether, and since when, a tick is running.
        /// </summary>
        private static volatile int inLoop = 0;
        private static DateTime lastLoopStartUtc;

        static AutoPilotManager()
        {
            // Field initializers run before this body, so detectedDevice ends up with the
            // ZDDeviceManager value, which Is24HzSeries and the start checks read.
            detectedDevice = ZDDeviceManager.GetDetectedDevice();
        }

        public static async Task InitializeAsync(CancellationToken ct = default)
        {
            // Cancellation through ct throws here, before the try, so no Release is owed on that
            // path.
            await initGate.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                if (!initialized) {
                    initialized = true;                 // marca ANTES de publicar o Task
                    readyTcs.TrySetResult();              // SignalReady
                }
            }
            catch (Exception ex)
            {
                // Faults Ready only if it is still incomplete, then rethrows to the caller.
                readyTcs.TrySetException(ex);
                throw;
            }
            finally
            {
                initGate.Release();
            }
        }
        public static async Task StartAsync(CancellationToken ct = default)
        {
            if (initInProgress) return;          // já inicializado

            // Set before any other check, so the device-match return below leaves it set and later
            // calls stop at the first check; the no-processor path clears it so a later call can
            // try again.
            initInProgress = true;

            // Devices matching the ha.ir.BL() value get no processor control at all; Start applies
            // the same check.
            if (detectedDevice == ha.ir.BL()) return;

            processor = ProcessorManager.GetProcessor();

            if (processor == null)
            {
                PlatformLog.Log(ha.ir.G() + PROCESSADOR + ha.ir.da());
                initInProgress = false;
                return;
            }

            // Unlike Start, this path marks started without opening a hardware Computer, so
            // computer keeps whatever it held; it also completes Ready.
            started = true;
            PlatformLog.Log(ha.ir.G() + PROCESSADOR + ha.ir.Gb());
            readyTcs.TrySetResult();
        }

        public static void Start()
        {
            // Returns while started is true, so a second Start does not reopen sensors.
            if (started) return;

            if (detectedDevice == ha.ir.BL()) return;

            processor = ProcessorManager.GetProcessor();

            if (processor == null)
            {
                PlatformLog.Log(ha.ir.G() + PROCESSADOR + ha.ir.da());
                return;
            }

            started = true;
            // Any earlier Computer is closed before a new one replaces it, so only one stays open.
            if (computer != null)
                computer.Close();
            computer = new Computer() { IsCpuEnabled = true, IsMemoryEnabled = true };

            computer.Open();
            computer.Accept(new UpdateVisitor());
            PlatformLog.Log(ha.ir.G() + PROCESSADOR + ha.ir.dB());

            // The sensor counts below are logged for diagnosis; a missing CPU logs false and zero
            // counts through the null-conditional fallbacks.
            var cpu = computer.Hardware.FirstOrDefault(h => h.HardwareType == HardwareType.Cpu);
            PlatformLog.Log(ha.ir.db() + (cpu != null));

            PlatformLog.Log(ha.ir.dC() + (cpu?.Sensors.Length ?? 0));
            PlatformLog.Log(ha.ir.dc() + (cpu?.Sensors.Count(s => s.SensorType == SensorType.Temperature) ?? 0));
            PlatformLog.Log(ha.ir.dD() + (cpu?.Sensors.Count(s => s.SensorType == SensorType.Clock && s.Name.Contains(ha.ir.CN())) ?? 0));
        }

        /// <summary>
        /// Releases only when the count is 0, so the count never exceeds its maximum of 1; a
        /// concurrent release between the check and Release raises SemaphoreFullException, which is
        /// swallowed.
        /// </summary>
        private static void ReleaseReentrancyGate()
        {
            try
            {
                if (reentrancyGate.CurrentCount == 0)          // já está bloqueado?
                    reentrancyGate.Release();                  // libera para o próximo
            }
            catch (SemaphoreFullException) { /* corrida com outra thread; ignore */ }
        }

        /// <summary>
        /// Stores the caller's list itself, not a copy, so later edits by the caller change the
        /// rates GetRecommendedRefreshRate chooses from.
        /// </summary>
        public static void SetRefreshFrequencies(List<int> frequencies)
        {
            framerateDomain = frequencies;
        }

        /// <summary>
        /// Stops only the TDP/FPS control of the Algorithm
        /// </summary>
        public static void Stop()
        {
            // Acts only after Start or StartAsync set started; StartedAutoPilot is left as is, so
            // a running loop is ended by StopAutoPilot.
            if (!started)
                return;

            if (processor != null)
            {
                processor = null;
            }

            // Reset FPS cap idle fail-safe state
            GameCantReachFPS = false;
            GameAvgFPS = 0;

            started = false;
            if (computer != null)
                computer.Close();
        }
        /// <summary>
        /// Inicia o AutoPilot de forma segura, definindo StartedAutoPilot == true
        /// </summary>
        public static void StartAutoPilot()
        {
            if (StartedAutoPilot) return; // Já iniciado, não reinicia
            if (!started) return; // Não inicializado, não inicia

            // Limits are read from PerformanceManager on every start, so changes there take effect
            // on the next StartAutoPilot; on battery, ReducePowerIfIsOnAC lowers tdpMax by 5 again
            // below.
            tdpMin = PerformanceManager.TDP_MIN;
            tdpMax = PerformanceManager.TDP_MAX;
            tdpMid = PerformanceManager.TDP_MID;
            aiTDP = tdpMin;
            PlatformLog.Log(ha.ir.G() + PROCESSADOR + ha.ir.dd() + tdpMin + ha.ir.dE() + tdpMid + ha.ir.de() + tdpMax);
            // The loop is armed only when TDP control is on and the effective mode equals the
            // ha.ir.BP() value; otherwise the limits above are read but StartedAutoPilot stays
            // false.
            if (ProfileRuntime.Global.ControlTDP && ProfileRuntime.Effective.TDPMode == ha.ir.BP())
            {
                aiTargetTDP = tdpMid;
                CurrentRefreshRate = ProfileRuntime.Global.CurrentRefreshRate; // Definir o refresh rate exibido para o usuário com base no perfil atual
                ProfileRuntime.Global.CurrentFPSTarget = ProfileRuntime.Effective.SelectedFPSTarget; // Definir o fps alvo atual (exibido para o usuário) com o valor do perfil atual
                PlatformLog.Log(ha.ir.G() + PROCESSADOR + ha.ir.dF() + CurrentRefreshRate + ha.ir.df() + ProfileRuntime.Global.CurrentFPSTarget); // Mostrar log dos valores atuais
                StartedAutoPilot = true;
                GameCantReachFPS = false;
                aiTargetTDP = tdpMid;
                // Zero means this loop has not written a TDP yet; TrackTdpPeak and the lowest-TDP
                // tracking then fall back to the current TDP.
                lastAIChangedTDP = 0;
                previousAverageFpsRead = 0;
                lastTdpAvailabilityHighDuringGameCantReach = 0;
                fpsChangeCounter = 0;
                lastAverageFps = -1;
                ap_lastAverageFps = -1;
                ap_stableCounter = 0;
                ap_changeRate = 1;
                ap_changeRateMultiplier = 0;
                GameAvgFPS = 0;
                lastDecision = ha.ir.aW();
                canIncreaseTDP = false;
                maxAtualIncreased = false;
                isInStreaming = false;
                // Reads the power line once and applies it at once, bypassing the two-reading
                // confirmation in UpdatePowerSource.
                isOnAC = SystemInformation.PowerStatus.PowerLineStatus == PowerLineStatus.Online;
                // Every session starts at the middle TDP, while aiTDP stays at tdpMin until the
                // first write, which lets the streaming branch in AutoPilot take effect on the
                // first tick.
                PerformanceManager.SetTDP(tdpMid);
                ReducePowerIfIsOnAC(isOnAC);
            }
        }
        public static void SetStreaming(bool streaming)
        {
            // Read on each AutoPilot tick; StartAutoPilot and StopAutoPilot clear it.
            isInStreaming = streaming;
        }
        /// <summary>
        /// Para qualquer execução de controle de TDP ou FPS e volta ao TDP intermediário
        /// </summary>
        public static void StopAutoPilot()
        {
            if (StartedAutoPilot)
            {
                PlatformLog.Log(ha.ir.dG());
                // Shows the profile's rate again and writes tdpMid back, the same value
                // StartAutoPilot starts from.
                CurrentRefreshRate = ProfileRuntime.Global.CurrentRefreshRate;
                StartedAutoPilot = false;
                // Reset FPS cap idle fail-safe state
                GameCantReachFPS = false;
                GameAvgFPS = 0;
                isInStreaming = false;
                PerformanceManager.SetTDP(tdpMid);
            }
        }
        /// <summary>
        /// Obtém a taxa de atualização recomendada com base no FPS atual
        /// - Escolhe a taxa mais próxima do FPS
        /// - No modo de economia de energia, prioriza taxas de até 60 Hz
        /// </summary>
        /// <param name="averageFps">FPS atual do jogo</param>
        /// <param name="powerSavingMode">Se está no modo de economia de energia (bateria)</param>
        /// <returns>Melhor taxa de atualização recomendada</returns>
        public static int GetRecommendedRefreshRate(double averageFps, bool powerSavingMode = false)
        {
            // Comportamento para bateria: tenta ser mais eficiente
            if (powerSavingMode)
            {
                // No modo de economia de energia, prioriza taxas mais baixas
                var lowerRates = framerateDomain.Where(rate => rate <= 60).ToList();

                // Rates above 60 are dropped first; with rates 48, 60 and 120 and 100 FPS this
                // returns 60, and with no rate at or below 60 the full list is used. Both paths
                // call First, so an empty framerateDomain throws InvalidOperationException, and
                // ties keep list order because OrderBy is stable.
                if (lowerRates.Count > 0)
                {
                    // Ordena por diferença de FPS (menor diferença = melhor)
                    return lowerRates
                        .OrderBy(rate => Math.Abs(rate - averageFps))
                        .First();
                }
            }

            // Ordena por diferença absoluta (mais próximo = melhor)
            return framerateDomain
                .OrderBy(rate => Math.Abs(rate - averageFps))
                .First();
        }

        /// <summary>
        /// Atualiza a taxa de atualização com base no FPS médio atual, com histerese para evitar trocas frequentes
        /// </summary>
        public static void UpdateRefreshRate(double currentAverageFps)
        {
            // Devices whose name starts with either Is24HzSeries prefix never change refresh rate
            // here.
            if (Is24HzSeries()) return;

            // ONLY change Refresh Rate if is on AC
            if (!isOnAC)
                return;

            // Checked before GetRecommendedRefreshRate, which would throw on an empty list.
            if (framerateDomain.Count == 0)
            {
                PlatformLog.Log(ha.ir.G() + PROCESSADOR + ha.ir.dg()); // Se não temos configuração de FPS, não atualizar
                return;
            }

            // Example: rates 60, 90 and 120 with 100 FPS give 90, since a gap of 10 beats 20.
            int estimatedRefreshRate = GetRecommendedRefreshRate(currentAverageFps);

            // Se é a primeira medição de FPS, inicializar
            if (lastAverageFps < 0)
            {
                lastAverageFps = currentAverageFps;
                fpsChangeCounter = 1; // Primeira leitura
                TargetRefreshRate = estimatedRefreshRate; // Armazenar o valor estimado, mas não aplicar ainda
                return; // Não aplicar esta taxa ainda
            }

            // Verificar se o FPS mudou significativamente
            var fpsdifference = Math.Abs(currentAverageFps - lastAverageFps);
            // Strictly greater than 7: with a reference of 58, a reading of 65 counts as stable
            // and 66 restarts the run.
            bool fpsChanged = fpsdifference > fpsChangeThreshold;

            if (fpsChanged)
            {
                // Se o FPS mudou significativamente, apenas resetar para começar a contar novamente
                fpsChangeCounter = 1; // Começar a contar novamente
                lastAverageFps = currentAverageFps; // Atualizar o valor de referência do FPS
                TargetRefreshRate = estimatedRefreshRate; // Armazenar o valor estimado, mas não aplicar ainda
            }
            else
            {
                // FPS estável, incrementar contador
                fpsChangeCounter++;
            }

            PlatformLog.Log(ha.ir.G() + PROCESSADOR + ha.ir.dH() + fpsChangeCounter + ha.ir.dh() + estimatedRefreshRate + ha.ir.dI() + lastAverageFps.ToString());

            // Só aplica a mudança de taxa após estabilidade suficiente
            if (fpsChangeCounter >= changesBeforeApply && TargetRefreshRate != ProfileRuntime.Global.CurrentRefreshRate)
            {
                // Reached after 60 consecutive calls without a jump of more than 7 FPS, and only
                // when the stored target differs from the profile's current rate; the counter then
                // restarts at 0.
                PlatformLog.Log(ha.ir.G() + PROCESSADOR + ha.ir.di() + CurrentRefreshRate + ha.ir.dJ() + TargetRefreshRate + ha.ir.dj());
                CurrentRefreshRate = TargetRefreshRate;
                ProfileRuntime.Global.CurrentRefreshRate = TargetRefreshRate;
                PlatformLog.Log(ha.ir.G() + PROCESSADOR + ha.ir.dK() + ProfileRuntime.Global.CurrentRefreshRate + ha.ir.dk() + ProfileRuntime.Effective.SelectedRefreshRate + ha.ir.Dw());
                fpsChangeCounter = 0; // Reset contador após aplicar a mudança
                // Profile state is updated before the GPU call, so ProfileRuntime already shows
                // the new rate when ChangeRefreshRate runs.
                GPUManager.ChangeRefreshRate(CurrentRefreshRate);
            }
        }

        /// <summary>
        /// Resets GameCantReachFPS state and TDP limit flags when FPS target changes
        /// </summary>
        public static void ResetGameCantReachFPS()
        {
            // Also clears both TDP step blocks, so after a target change the loop may cut or raise
            // TDP again.
            GameCantReachFPS = false;
            canIncreaseTDP = false;
            maxAtualIncreased = false;
        }

        /// <summary>
        /// Verifica a fonte de energia e aplica a mudança após duas leituras consecutivas diferentes
        /// </summary>
        private static void UpdatePowerSource()
        {
            // Example: on AC, one battery reading bumps the counter to 1 and a second in a row
            // switches isOnAC, while an AC reading in between resets the counter to 0.
            bool onAC = SystemInformation.PowerStatus.PowerLineStatus == PowerLineStatus.Online;
            if (onAC == isOnAC)
            {
                powerStatusChangeCounter = 0;
                return;
            }

            powerStatusChangeCounter++;
            if (powerStatusChangeCounter >= 2)
            {
                PlatformLog.Log(ha.ir.G() + PROCESSADOR + ha.ir.dL() + onAC);
                isOnAC = onAC;
                powerStatusChangeCounter = 0;
                ReducePowerIfIsOnAC(isOnAC);
            }
        }

        /// <summary>
        /// On AC the full ceiling, the profile FPS target, frame limit and refresh rate are
        /// restored. On battery the ceiling drops by 5; if aiTDP sat exactly at the old ceiling it
        /// moves down 5 and is written at once (30 becomes 25), and the frame limit is set to the
        /// lowest available refresh rate.
        /// </summary>
        static void ReducePowerIfIsOnAC(bool onAC)
        {
            if (onAC)
            {
                PlatformLog.Log(ha.ir.G() + PROCESSADOR + ha.ir.dl());
                tdpMax = PerformanceManager.TDP_MAX;
                ProfileRuntime.Global.CurrentFPSTarget = ProfileRuntime.Effective.SelectedFPSTarget; // Definir o fps alvo atual (exibido para o usuário) com o valor do perfil atual
                RTSSController.Instance.SetFramerateLimit(ProfileRuntime.Effective.SelectedFPSLimit);
                ProfileRuntime.Global.CurrentRefreshRate = ProfileRuntime.Effective.SelectedRefreshRate;
            }
            else
            {
                PlatformLog.Log(ha.ir.G() + PROCESSADOR + ha.ir.dM());
                if (aiTDP == tdpMax)
                {
                    aiTDP = tdpMax - 5;
                    PlatformLog.Log(ha.ir.G() + PROCESSADOR + ha.ir.dm() + aiTDP);
                    PerformanceManager.SetTDP(aiTDP);
                    evaluator.OnTdpChanged();
                }
                tdpMax = PerformanceManager.TDP_MAX - 5f;
                List<int> domain = GPUManager.GetAvailableRefreshRates();
                // With no rates reported the frame limit is left unchanged.
                if (domain.Count > 0)
                {
                    var orderedDomain = domain.OrderBy(frequency => frequency).ToList();
                    RTSSController.Instance.SetFramerateLimit(orderedDomain[0]);
                }
            }
        }

        /// <summary>
        /// Plain, case-sensitive prefix match of the device name against two values.
        /// </summary>
        private static bool Is24HzSeries()
        {
            if (detectedDevice.StartsWith(ha.ir.BF()) || detectedDevice.StartsWith(ha.ir.BG()))
                return true;

            return false;
        }

        /// <summary>
        /// Raises the recorded peak to the last TDP this loop wrote, or to the current TDP when
        /// nothing was written yet. If the evaluator reports Failure while TDP equals that peak,
        /// maxAtualIncreased blocks further one-step raises. Example: peak 20 and last write 22
        /// give a peak of 22, and Failure at 22 sets the block.
        /// </summary>
        private static void TrackTdpPeak(SimpleTdpEvaluator.DecisionResult result, double currentTdp)
        {
            if (lastAIChangedTDP != 0)
            {
                if (lastTdpAvailabilityHighDuringGameCantReach < lastAIChangedTDP)
                    lastTdpAvailabilityHighDuringGameCantReach = lastAIChangedTDP;
            }
            else if (currentTdp > lastTdpAvailabilityHighDuringGameCantReach)
            {
                lastTdpAvailabilityHighDuringGameCantReach = currentTdp;
            }

            if (result == SimpleTdpEvaluator.DecisionResult.Failure && lastTdpAvailabilityHighDuringGameCantReach == currentTdp)
            {
                maxAtualIncreased = true;
            }

            PlatformLog.Log(ha.ir.dN() + lastAIChangedTDP + ha.ir.dn() + lastTdpAvailabilityHighDuringGameCantReach + ha.ir.dO() + currentTdp + ha.ir.@do() + result + ha.ir.dP() + maxAtualIncreased);
        }

        /// <summary>
        /// Rules are checked in order and the first match wins. Once the first two rules fail, any
        /// fpsRatio of 1.05 or more gives the ha.ir.dp() value whatever tdpRatio is; anything
        /// unmatched gives the ha.ir.dq() value. Example: ratio 0.85, GPU 95, CPU 60 and tdpRatio
        /// 0.75 miss the first five rules and match the sixth.
        /// </summary>
        private static string EvaluateDecision(double fpsRatio, double tdpRatio, SystemMetrics metrics)
        {
            if (fpsRatio >= 0.98 && tdpRatio > 0.45 && metrics.GpuUsage < 75f)
                return ha.ir.dp();

            if (metrics.GpuUsage < 20f && metrics.CpuUsage < 10f)
                return ha.ir.dQ();

            if (fpsRatio >= 1.05 && tdpRatio >= 0.7)
                return ha.ir.dp();

            if (fpsRatio >= 1.05 && tdpRatio < 0.7)
                return ha.ir.dp();

            if (fpsRatio >= 0.99 && tdpRatio >= 0.7 && metrics.GpuUsage < 75f)
                return ha.ir.dp();

            if (fpsRatio < 0.9 && metrics.GpuUsage > 90f && metrics.CpuUsage > 50f && tdpRatio >= 0.7)
                return ha.ir.dp();

            return ha.ir.dq();
        }

        /// <summary>
        /// Smooths the raw ratio first, then tests rules in order. The 5-second cooldown is shared:
        /// every rule that returns something other than the ha.ir.dq() value stamps
        /// lastGpuClockIncreaseTime. Example: GPU 90 with smoothed ratio 0.9 returns the ha.ir.dR()
        /// value if 5 seconds have passed, else the ha.ir.dq() value.
        /// </summary>
        private static string EvaluateFallbackDecision(double fpsRatio, double tdpRatio, SystemMetrics metrics)
        {
            double smoothedRatio = fpsRatioSmoother.Update(fpsRatio);
            DateTime now = DateTime.UtcNow;
            bool cooldownElapsed = now - lastGpuClockIncreaseTime >= gpuClockIncreaseCooldown;

            if (metrics.GpuUsage < 15f && metrics.CpuUsage < 8f && smoothedRatio > 1d && cooldownElapsed)
            {
                lastGpuClockIncreaseTime = now;
                return ha.ir.dQ();
            }

            if (smoothedRatio < 0.95 && metrics.GpuUsage >= 85f)
            {
                if (cooldownElapsed)
                {
                    lastGpuClockIncreaseTime = now;
                    return ha.ir.dR();
                }
                return ha.ir.dq();
            }

            if (smoothedRatio > 1.05 && tdpRatio >= 0.4 && metrics.GpuUsage <= 70f)
            {
                if (cooldownElapsed)
                {
                    lastGpuClockIncreaseTime = now;
                    return ha.ir.dp();
                }
                return ha.ir.dq();
            }

            // Inside 0.97 to 1.03 the result is the hold value, so small ratio noise causes no
            // step.
            if (smoothedRatio >= 0.97 && smoothedRatio <= 1.03)
                return ha.ir.dq();

            // Unlike the rules above, a blocked cooldown here falls through to the final hold.
            if (smoothedRatio > 1.03 && metrics.GpuUsage < 60f && tdpRatio > 0.5)
            {
                if (cooldownElapsed)
                {
                    lastGpuClockIncreaseTime = now;
                    return ha.ir.dp();
                }
            }

            return ha.ir.dq();
        }

        #region Métodos Uniformizados
        /// <summary>
        /// Runs once per metrics snapshot: every tick updates the histories and the evaluator,
        /// every sixteenth runs the full decision, and any tick may write aiTDP when it differs
        /// from the last written value and the decision is not the ha.ir.dq() value. Returns
        /// without work when the loop is off, the snapshot is over 2 seconds old, another tick is
        /// running or the frame limiter is not hooked.
        /// </summary>
        public static async Task AutoPilot(SystemMetrics _systemMetrics)
        {
            if (!StartedAutoPilot) return;
            // Validar se o SystemMetrics são válidos
            var timeSinceMetrics = DateTime.UtcNow - _systemMetrics.Timestamp;
            if (timeSinceMetrics.TotalSeconds > 2)
                return; // SystemMetrics muito antigo (> 2 segundos) – ignora

            // SemaphoreSlim como barreira contra reentrada
            if (!await reentrancyGate.WaitAsync(0))
            {
                // The busy case is logged as an error and the tick is dropped, not queued.
                PlatformLog.LogError(ha.ir.G() + PROCESSADOR + ha.ir.gC());
                return;
            }

            Interlocked.Exchange(ref inLoop, 1);
            lastLoopStartUtc = DateTime.UtcNow;

            try
            {
                // Replaces aiTDP only while it is still at the floor, as right after
                // StartAutoPilot, using the first of the silent TDP values.
                if (isInStreaming && aiTDP == tdpMin)
                {
                    var silentTDP = PerformanceManager.GetSilentValues();
                    aiTDP = silentTDP[0];
                    PerformanceManager.SetTDP(aiTDP);
                }

                // Returning here still runs finally, which frees the gate; UpdatePowerSource and
                // the tick counter are skipped too.
                if (!RTSSController.Instance.IsHooked)
                    return;

                UpdatePowerSource();
                frameRateCounter++;

                // Truncated to int; a zero reading skips all evaluation and TDP writes for this
                // tick.
                int onScreenFps = (int)_systemMetrics.Fps;

                if (onScreenFps > 0)
                {
                    evaluator.TargetFps = ProfileRuntime.Global.CurrentFPSTarget;
                    // The evaluator sees the current target, which is the lowered reachable target
                    // while GameCantReachFPS holds.
                    var adaptiveResult = evaluator.TickUpdate(onScreenFps);

                    // With Afmf set the off-screen count is twice the measured FPS, so 45 becomes
                    // 90, and fpsRatio below uses this doubled value.
                    int offScreenFps = _systemMetrics.Afmf ? (int)(_systemMetrics.Fps * 2f) : (int)_systemMetrics.Fps;
                    double avgTotalFps = fpsSmoother.Update(onScreenFps);
                    fromFpsSmoother.Update(offScreenFps);
                    frametimeSmoother.Update(_systemMetrics.Frametime);

                    if (frameRateCounter % 2 == 0)
                    {
                        PlatformLog.Log(ha.ir.G() + PROCESSADOR + ha.ir.gc() + onScreenFps + ha.ir.gD() + avgTotalFps + ha.ir.gd() + adaptiveResult + ha.ir.gE() + PerformanceManager.currentTDP + ha.ir.ge() + StartedAutoPilot + ha.ir.gF() + ProfileRuntime.Global.CurrentRefreshRate + ha.ir.dk() + ProfileRuntime.Effective.SelectedRefreshRate + ha.ir.Dw());
                    }

                    // Each history keeps the last 10 samples by dropping the oldest, and this tick
                    // has just added one, so the averages below never see an empty list.
                    fromFpsList.Add(offScreenFps);
                    if (fromFpsList.Count > 10)
                    {
                        fromFpsList.RemoveAt(0);
                    }

                    // Adiciona à lista de FPS
                    fpsList.Add(onScreenFps);
                    if (fpsList.Count > 10)
                    {
                        fpsList.RemoveAt(0);
                    }

                    // Adiciona à lista de Frame Time
                    frameTimes.Add(_systemMetrics.Frametime);
                    if (frameTimes.Count > 10)
                    {
                        frameTimes.RemoveAt(0);
                    }

                    // Obter resolução do monitor
                    var resolution = _systemMetrics.Resolution.ToLower().Split('x');

                    // Starts from the TDP PerformanceManager reports, not from aiTDP; the branches
                    // below adjust this local copy.
                    double newTdp = PerformanceManager.currentTDP;
                    // Calcula a porcentagem de TDP atual, onde tdpMin = 0.0 e tdpMax = 1.0
                    double deltaTDP = (newTdp - tdpMin) / (tdpMax - tdpMin);
                    // Example: 90 off-screen FPS against a target of 60 gives 1.5.
                    double fpsRatio = (double)offScreenFps / ProfileRuntime.Global.CurrentFPSTarget;

                    // A zero range (tdpMax equal to tdpMin) yields NaN or infinity; 0.001 keeps
                    // later comparisons working as a near-floor ratio. Normal example: range 10 to
                    // 30 at 24 gives 0.7.
                    if (double.IsNaN(deltaTDP) || double.IsInfinity(deltaTDP))
                    {
                        PlatformLog.Log(ha.ir.G() + PROCESSADOR + ha.ir.gf());
                        deltaTDP = 0.001; // Valor padrão seguro para não quebrar cálculos
                    }

                    // The off-screen average, doubled under Afmf; it is the value that becomes the
                    // reachable target.
                    double avgFps = fromFpsList.Average();
                    var newDecision = ha.ir.dq();
                    var hasChanged = false;

                    // Restaurar o TDP salvo antes do estado ocioso
                    if (restoreTdpAfterIdle)
                    {
                        // Runs on the tick after an idle decision; hasChanged skips the remote
                        // query on an evaluation tick, and the ha.ir.dR() value lets the final
                        // write go through.
                        hasChanged = true;
                        newTdp = tdpBeforeIdle;
                        restoreTdpAfterIdle = false;
                        aiTDP = Math.Clamp(newTdp, tdpMin, tdpMax);
                        newDecision = ha.ir.dR();
                    }

                    // True once per 16 ticks with FPS; other ticks only record samples and may
                    // apply a pending write.
                    if (frameRateCounter == AP_EVALUATION_INTERVAL)
                    {
                        // The first evaluation after a start or a baseline move only records the
                        // average.
                        if (ap_lastAverageFps < 0)
                        {
                            ap_lastAverageFps = avgTotalFps; // Reinicializar
                            ap_changeRate = 1;
                            ap_changeRateMultiplier = 0;
                        }
                        else if (Math.Abs(avgTotalFps - ap_lastAverageFps) > fpsChangeThreshold)
                        {
                            // Example: four large moves without enough stable cycles to decay the
                            // multiplier push it past 3 and move the baseline to the current
                            // average.
                            ap_changeRateMultiplier++;
                            if (ap_changeRateMultiplier > ap_stabilityThreshold)
                            {
                                ap_lastAverageFps = avgTotalFps;
                                ap_changeRate = 1;
                                ap_changeRateMultiplier = 0;
                            }
                        }
                        else
                        {
                            ap_changeRate++;
                            if (ap_changeRateMultiplier > 0)
                                ap_changeRateMultiplier--;
                        }

                        PlatformLog.Log(ha.ir.G() + PROCESSADOR + ha.ir.gG() + ap_stableCounter + ha.ir.dI() + ap_lastAverageFps);
                        PlatformLog.Log(ha.ir.G() + PROCESSADOR + ha.ir.gg() + fromFpsList.Count + ha.ir.gH() + frameTimes.Count + ha.ir.gh() + fpsList.Count + ha.ir.gI() + _systemMetrics.Resolution + ha.ir.H());

                        // At or above 70% of the TDP range the ratio alone counts; below it the
                        // game must also have been stable for 60 evaluation cycles with GPU use
                        // above 85%. Neither fires while GameCantReachFPS is already set.
                        bool cantReachAtHighTdp = deltaTDP >= 0.7 && !GameCantReachFPS && fpsRatio < 0.9;
                        bool cantReachWhileGpuBound = deltaTDP < 0.7 && ap_changeRate >= changesBeforeApply && !GameCantReachFPS && fpsRatio < 0.9 && _systemMetrics.GpuUsage > 85f;
                        if (cantReachWhileGpuBound || cantReachAtHighTdp)
                        {
                            ap_holdCounter++;
                            PlatformLog.Log(ha.ir.G() + PROCESSADOR + ha.ir.gi() + ap_holdCounter + ha.ir.gJ() + avgTotalFps.ToString(ha.ir.gj()));
                            // Needs three evaluation cycles in a row; an avgFps of 47.6 then sets
                            // the shown target to 47.
                            if (ap_holdCounter >= 3)
                            {
                                int reachableFpsTarget = (int)Math.Floor(avgFps);
                                GameCantReachFPS = true;
                                GameAvgFPS = Math.Floor(avgFps);
                                ProfileRuntime.Global.CurrentFPSTarget = reachableFpsTarget; // Definir o fps alvo atual (exibido para o usuário)
                                hasChanged = true;
                                newDecision = ha.ir.gK();
                                // Records the current TDP as a peak candidate before the target
                                // drops.
                                TrackTdpPeak(adaptiveResult, newTdp);

                                PlatformLog.Log(ha.ir.G() + PROCESSADOR + ha.ir.gk() + reachableFpsTarget);
                                ap_stableCounter = 0;
                                ap_changeRate = 1;
                                ap_changeRateMultiplier = 0;
                                ap_holdCounter = 0;
                            }
                        }
                        else
                        {
                            ap_holdCounter = 0;
                        }

                        // A previous average of 0 marks the first cycle, so both deltas are 0 and
                        // adjustmentRatio stays 0.
                        bool isFirstIteration = previousAverageFpsRead == 0;
                        double fpsChange = isFirstIteration ? 0 : avgTotalFps - previousAverageFpsRead;
                        // tdpChange compares against the last value this loop wrote, not the
                        // previous cycle's TDP.
                        double tdpChange = isFirstIteration ? 0 : PerformanceManager.currentTDP - lastAIChangedTDP;
                        // Example: 60 FPS at 15 TDP gives 4; Max with 1 keeps a zero or tiny TDP
                        // from blowing up the ratio.
                        double currentEfficiency = avgTotalFps / Math.Max(1f, PerformanceManager.currentTDP);

                        // Filtrar deltas de FPS impossíveis (artefatos de medida)
                        bool isSaltoExtremo = Math.Abs(fpsChange) > 100.0;
                        double filteredFpsChange = isSaltoExtremo ? 0 : fpsChange;
                        double filteredTdpChange = isSaltoExtremo ? 0 : tdpChange;
                        // Example: fpsChange 6 over tdpChange 2 gives 3; results are clamped to
                        // -50..50, and a zero TDP change gives 0.
                        double adjustmentRatio = !isFirstIteration && filteredTdpChange != 0 ? Math.Clamp(filteredFpsChange / filteredTdpChange, -50, 50) : 0;

                        // A jump of more than 100 FPS also forces the ha.ir.dq() decision and sets
                        // hasChanged, so no query is made and no TDP is written this cycle.
                        if (isSaltoExtremo)
                        {
                            hasChanged = true;
                            newDecision = ha.ir.dq();
                            PlatformLog.Log(ha.ir.gL() + fpsChange.ToString(ha.ir.ee()) + ha.ir.gl());
                        }

                        // Stored after the deltas are computed, so the next cycle compares against
                        // this one.
                        previousAverageFpsRead = avgTotalFps;
                        // Sends the lowered target while the game can't reach FPS, otherwise the
                        // profile's selected target.
                        int fpsTarget = GameCantReachFPS ? ProfileRuntime.Global.CurrentFPSTarget : ProfileRuntime.Effective.SelectedFPSTarget;

                        double frametime = frameTimes.Average();
                        float expectedFrametime = avgTotalFps > 0 ? 1000f / (float)avgTotalFps : 16.67f;
                        // Example: at 60 FPS the expected time is 16.67 ms, so an average below
                        // 8.33 ms is replaced by 16.67.
                        if (frametime < expectedFrametime * 0.5f)
                        {
                            PlatformLog.Log(ha.ir.gM() + frametime.ToString(ha.ir.gm()) + ha.ir.gN() + avgTotalFps.ToString(ha.ir.gj()) + ha.ir.gn() + expectedFrametime.ToString(ha.ir.Gk()));
                            frametime = expectedFrametime;
                        }

                        if (!hasChanged)
                        {
                            // The resolution was lower-cased and split on x; a value not in
                            // WIDTHxHEIGHT form makes this throw, which the catch logs, ending the
                            // tick.
                            newDecision = await AutopilotClient.GetAITDPAsync(fpsTarget, frametime, fpsList.Average(), avgFps,
                                (int)_systemMetrics.GpuUsage, (int)_systemMetrics.GpuClock, (int)_systemMetrics.GpuTemperature,
                                (int)_systemMetrics.CpuUsage, (int)_systemMetrics.CpuClock, (int)_systemMetrics.CpuTemperature,
                                int.Parse(resolution[0]), int.Parse(resolution[1]), _systemMetrics.RefreshRate,
                                tdpMin, tdpMax, fpsChange, tdpChange, currentEfficiency, adjustmentRatio);

                            // Only the ha.ir.gb() reply switches to the local rules; any other
                            // reply is used as is.
                            if (newDecision == ha.ir.gb())
                                newDecision = EvaluateFallbackDecision(fpsRatio, deltaTDP, _systemMetrics);
                        }

                        PlatformLog.Log(ha.ir.gO() + adaptiveResult + ha.ir.go() + newDecision);

                        // After a cycle with the ha.ir.dp() decision, aiTargetTDP follows the
                        // lowest TDP reached, using the last written value when one exists.
                        if (lastDecision == ha.ir.dp())
                        {
                            if (lastAIChangedTDP != 0)
                            {
                                if (lastAIChangedTDP < aiTargetTDP)
                                    aiTargetTDP = lastAIChangedTDP;
                            }
                            else if (newTdp < aiTargetTDP)
                                aiTargetTDP = newTdp;

                            // Failure at that lowest point sets canIncreaseTDP, which blocks
                            // further one-step cuts.
                            if (adaptiveResult == SimpleTdpEvaluator.DecisionResult.Failure && aiTargetTDP == newTdp)
                            {
                                canIncreaseTDP = true;
                            }
                        }
                        else if (lastDecision == ha.ir.dR())
                        {
                            TrackTdpPeak(adaptiveResult, newTdp);
                        }

                        // Decide se aumenta ou diminui TDP baseado nesta decisão
                        if (newDecision == ha.ir.dp())
                        {
                            // The same decision twice with an evaluator Failure holds TDP and only
                            // logs.
                            if (lastDecision == ha.ir.dp() && adaptiveResult == SimpleTdpEvaluator.DecisionResult.Failure)
                            {
                                PlatformLog.Log(ha.ir.gP() + lastAIChangedTDP + ha.ir.dO() + newTdp);
                            }
                            else
                            {
                                // GPU use of 85% or more with fpsRatio under 1.1 also blocks the
                                // cut; 88% with a ratio of 1.05 keeps TDP.
                                bool gpuBound = _systemMetrics.GpuUsage >= 85f && fpsRatio < 1.1;
                                if (!canIncreaseTDP && !gpuBound)
                                {
                                    newTdp -= 1;
                                    PlatformLog.Log(ha.ir.gp() + newTdp);
                                }
                                else if (gpuBound)
                                {
                                    PlatformLog.Log(ha.ir.gQ() + _systemMetrics.GpuUsage + ha.ir.gq() + fpsRatio.ToString(ha.ir.Gk()));
                                }
                            }
                        }
                        else if (newDecision == ha.ir.dR())
                        {
                            if (lastDecision == ha.ir.dR() && adaptiveResult == SimpleTdpEvaluator.DecisionResult.Failure)
                            {
                                PlatformLog.Log(ha.ir.gR() + lastAIChangedTDP + ha.ir.dO() + newTdp);
                            }
                            else if (!maxAtualIncreased)
                            {
                                // Raises by one unless maxAtualIncreased marks this TDP as the
                                // peak where Failure was seen.
                                newTdp += 1;
                                PlatformLog.Log(ha.ir.gr() + newTdp);
                            }
                        }
                        else if (newDecision == ha.ir.gK())
                        {
                            // Never lowers on this decision: TDP rises to aiTargetTDP, or to
                            // tdpMid when that is 0.
                            newTdp = Math.Max(newTdp, aiTargetTDP == 0 ? tdpMid : aiTargetTDP);
                        }
                        else if (newDecision == ha.ir.dQ())
                        {
                            // Estado ocioso: salvar o TDP atual e reduzir para 10% da faixa
                            tdpBeforeIdle = newTdp;
                            restoreTdpAfterIdle = true;
                            // Example: range 10 to 30 gives 12; the saved TDP returns on the next
                            // tick through restoreTdpAfterIdle.
                            newTdp = 0.1 * (tdpMax - tdpMin) + tdpMin;
                        }

                        lastDecision = newDecision;
                        // Every outcome is clamped to the current range, whose top is 5 below the
                        // full maximum on battery.
                        aiTDP = Math.Clamp(newTdp, tdpMin, tdpMax);
                        if (aiTDP < aiTargetTDP)
                            aiTargetTDP = aiTDP;
                        if (aiTDP > aiTargetTDP)
                            canIncreaseTDP = false;
                        if (aiTDP < lastTdpAvailabilityHighDuringGameCantReach)
                            maxAtualIncreased = false;

                        PlatformLog.Log(ha.ir.gS() + newDecision + ha.ir.gs() + fpsTarget + ha.ir.Bv() + newTdp + ha.ir.gT() + aiTDP);
                    }

                    // Sits inside the FPS check, so the counter resets only on ticks with FPS; a
                    // zero-FPS tick landing on 16 lets it pass 16 without an evaluation until the
                    // next tick with FPS resets it.
                    if (frameRateCounter > AP_COUNTER_RESET)
                    {
                        frameRateCounter = 0;
                    }

                    // Writes only on a real change, then notifies the evaluator and records
                    // lastAIChangedTDP so the same value is not written again; this also applies
                    // the idle restore on ticks without an evaluation.
                    if (newDecision != ha.ir.dq() && aiTDP != lastAIChangedTDP)
                    {
                        PlatformLog.Log(ha.ir.gt() + aiTDP);
                        PerformanceManager.SetTDP(aiTDP);
                        evaluator.OnTdpChanged();
                        lastAIChangedTDP = aiTDP;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a parse error or a failed remote call, is logged and
                // ends the tick; finally still frees the gate.
                PlatformLog.LogError(ha.ir.G() + PROCESSADOR + ha.ir.gU() + ex.Message + ha.ir.l() + ex.StackTrace);
            }
            finally
            {
                Interlocked.Exchange(ref inLoop, 0);
                // Released on every exit because every path into try has taken the gate.
                reentrancyGate.Release();
            }
        }
        #endregion

    }
}
